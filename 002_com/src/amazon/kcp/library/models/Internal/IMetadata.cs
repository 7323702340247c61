/*
 * Mutable metadata for a download item: title, ASIN, content types, authors, publishers,
 * publication date, cover, error state and substate, and an int state. It combines the read-only
 * download item view with an image setter.
 */
using com.amazon.system.drawing;
using com.amazon.kcp.application.Internal;

namespace com.amazon.kcp.library.models.Internal
{
    public interface IMetadata : IDownloadBookItem, IListableBook, IImageSetter
	{
		string getContentType();
		void empty();
		void setTitle(string title);
		void setAsin(string asin);
		void setCdeContentType(string cdeContentType);
		void setContentType(string content_type);
		void setCover(Image cover);
		void setErrorState(string error);
        void setErrorSubstate(string errorSubstate);
		void setState(int state);
		/// <summary>
		/// Copies fields from another IMetadata into this one.
		/// </summary>
		void copy(IMetadata src);
        void addAuthor(string author);
		void addPublisher(string publisher);
		string getCdeContentType();
		string getPublicationDate();
		System.Collections.Generic.List<string> getPublishers();
		System.Collections.Generic.List<string> getAuthors();
		void setPublicationDate(string publicationDate);
	}
}
