/*
 * Supplies Genre's validation through Genre's MetadataType attribute. Name is required and limited
 * to 100 characters, and About to 4000, with messages from the GenreMandatory and FieldMaxLenght
 * resources.
 */
using System.ComponentModel.DataAnnotations;
using SoltaRia.GALRILOR.Resources;

namespace SoltaRia.GALRILOR.Domain
{
    interface IGenre
    {
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght",
              ErrorMessageResourceType = typeof(Strings))]
        [Required(ErrorMessageResourceName = "GenreMandatory",
            ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Name")]
        string Name
        {
            get;
            set;
        }

        [Display(Name = "About")]
        [StringLength(4000, ErrorMessageResourceName = "FieldMaxLenght",
          ErrorMessageResourceType = typeof(Strings))]
        string About
        {
            get;
            set;
        }
        
    }
}
