/*
 * Supplies Publisher's validation through Publisher's MetadataType attribute. Name is required and
 * at most 100 characters, and About at most 4000, with messages from the PublisherMandatory and
 * FieldMaxLenght resources.
 */
using SoltaRia.GALRILOR.Resources;
using System.ComponentModel.DataAnnotations;

namespace SoltaRia.GALRILOR.Domain
{
    interface IPublisher
    {

        [Display(Name = "Name")]
        [Required(ErrorMessageResourceName = "PublisherMandatory",
        ErrorMessageResourceType = typeof(Strings))]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght",
              ErrorMessageResourceType = typeof(Strings))]
        string Name
        {
            get;
            set;
        }

        [StringLength(4000, ErrorMessageResourceName = "FieldMaxLenght",
               ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "About")]
        string About
        {
            get;
            set;
        }

    }
}
