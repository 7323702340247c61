/*
 * Holds Book's validation annotations. Title is required, and each listed text property has a
 * maximum length, with error messages from the Strings resources.
 */
using SoltaRia.GALRILOR.Resources;
using System.ComponentModel.DataAnnotations;

namespace SoltaRia.GALRILOR.Domain
{
    interface IBook
    {
        /// <summary>
        /// Title is the only required member here and is limited to 250 characters; its message
        /// resource is TitleMandatory.
        /// </summary>
        [StringLength(250, ErrorMessageResourceName = "FieldMaxLenght",
          ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Title")]
        [Required(ErrorMessageResourceName = "TitleMandatory",
       ErrorMessageResourceType = typeof(Strings))]
        string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Language allows 40 characters. Book.Update copies the search result's Language without
        /// shortening it.
        /// </summary>
        [StringLength(40, ErrorMessageResourceName = "FieldMaxLenght",
         ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Language")]
        string Language
        {
            get;
            set;
        }

        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght",
          ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Format")]
        string Format
        {
            get;
            set;
        }

        [StringLength(250, ErrorMessageResourceName = "FieldMaxLenght",
         ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "SubTitle")]
        string SubTitle
        {
            get;
            set;
        }

        /// <summary>
        /// ISBN13 and ISBN10 allow 20 characters each.
        /// </summary>
        [StringLength(20, ErrorMessageResourceName = "FieldMaxLenght",
         ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "ISBN13")]
        string ISBN13
        {
            get;
            set;
        }

        [Display(Name = "ISBN10")]
        [StringLength(20, ErrorMessageResourceName = "FieldMaxLenght",
         ErrorMessageResourceType = typeof(Strings))]
        string ISBN10
        {
            get;
            set;
        }

        /// <summary>
        /// Weight is capped at 10 characters, while Book.Update copies it from the search result as
        /// text with no length check.
        /// </summary>
        [Display(Name = "Weight")]
        [StringLength(10, ErrorMessageResourceName = "FieldMaxLenght",
         ErrorMessageResourceType = typeof(Strings))]
        string Weight
        {
            get;
            set;
        }
      
    }
}
