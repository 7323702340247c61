/*
 * Declares a tag's name and description with DataAnnotations validation rules, whose error
 * messages are looked up in the Strings resources.
 */
using SoltaRia.GALRILOR.Resources;
using System.ComponentModel.DataAnnotations;

namespace SoltaRia.GALRILOR.Domain
{
    interface ITag
    {
        /// <summary>
        /// Name must be present and at most 100 characters.
        /// </summary>
        [Required(ErrorMessageResourceName = "AuthorMandatory", ErrorMessageResourceType = typeof(Strings))]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "Name")]
        string Name { get; set; }

        /// <summary>
        /// About may be left empty but is capped at 4000 characters.
        /// </summary>
        [StringLength(4000, ErrorMessageResourceName = "FieldMaxLenght", ErrorMessageResourceType = typeof(Strings))]
        [Display(Name = "About")]
        string About { get; set; }
    }
}
