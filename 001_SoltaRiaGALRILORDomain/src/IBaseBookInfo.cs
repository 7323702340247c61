/*
 * Describes one book as returned by a web search. Apart from the author, genre and tag lists, the
 * Thumb bytes and IsValid, every value is text. Book.Update parses what it needs: Width, Height
 * and Rating as invariant-culture numbers, and the date from the Publisher text.
 */
using System.Collections.Generic;

namespace SoltaRia.GALRILOR.Domain
{
    public interface IBaseBookInfo
    {
        List<BaseAuthorInfo> Authors { get; set; }
        List<string> Genres { get; set; }
        List<string> Tags { get; set; }

        /// <summary>
        /// Thumb is the only image carried as bytes; the other images are URL text.
        /// </summary>
        byte[] Thumb { get; set; }
        string BackImage { get; set; }
        string Binding { get; set; }
        string Description { get; set; }
        string DetailUrl { get; set; }
        string Edition { get; set; }
        string FormatedPrice { get; set; }
        string Height { get; set; }
        string ISBN10 { get; set; }
        string ISBN13 { get; set; }
        string Language { get; set; }
        string LargeImage { get; set; }
        string Length { get; set; }
        string NumberOfPages { get; set; }
        string PublicationDate { get; set; }
        string Publisher { get; set; }
        string Rating { get; set; }
        string Series { get; set; }
        string SmallImage { get; set; }
        string Title { get; set; }
        string TOC { get; set; }
        string Weight { get; set; }
        string Width { get; set; }
        bool IsValid { get; set; }
        string LCCN { get; set; }
    }
}
