/*
 * Declares Author's validation rules as annotations on a partial interface. Name is required and
 * at most 100 characters, and About is at most 4000, with messages taken from the Strings
 * resources.
 */
using SoltaRia.GALRILOR.Resources;
using System.ComponentModel.DataAnnotations;

namespace SoltaRia.GALRILOR.Domain
{
    partial interface IAuthor
    {
        [Required(ErrorMessageResourceName = "AuthorMandatory",
            ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Name")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght",
          ErrorMessageResourceType = typeof(Strings))]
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
