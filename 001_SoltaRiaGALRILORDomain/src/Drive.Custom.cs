using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Resources;
using System.IO;
using System.Collections.ObjectModel;

namespace SoltaRia.GALRILOR.Domain
{
    #region IDrive

    public partial interface IDrive : IDataErrorInfo, IFormattable
    {
    }
    #endregion
    [MetadataType(typeof(IDrive))]
    public partial class Drive : IDrive
    {
        [NonSerialized]
        private DataErrorInfoSupport dataErrorInfoSupport;

        /// <summary>
        /// Initializes a new instance of the <see cref="Drive"/> class.
        /// </summary>
        public Drive()
            : base()
        {
            // Each new drive gets a distinct key before it is saved. CreateDrive then replaces it
            // with the given key.
            DriveId = Guid.NewGuid();
            this.dataErrorInfoSupport = new DataErrorInfoSupport(this);
        }

        string System.ComponentModel.IDataErrorInfo.Error
        {
            get { return dataErrorInfoSupport.Error; }
        }


        string System.ComponentModel.IDataErrorInfo.this[string memberName]
        {
            get { return dataErrorInfoSupport[memberName]; }
        }

        /// <summary>
        /// Returns the string representation of this instance.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns>The string representation of this instance.</returns>
        /// <seealso cref="System.Object.ToString"/>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, Strings.NameToString, Name);
        }
        /// <summary>
        /// DriveLetter is derived from Letter, so a Letter change must also raise DriveLetter.
        /// Without this, bound views would keep showing the old letter.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);
            if (property == "Letter")
            {
                this.OnPropertyChanged("DriveLetter");
            }
        }

        /// <summary>
        /// Gets the drive letter.
        /// </summary>
        /// <value>The drive letter.</value>
        public string DriveLetter
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Letter))
                {
                    // Strips every directory separator. On Windows "C:\" becomes "C:". Null or
                    // empty is returned as is.
                    return this.Letter.Replace(Path.DirectorySeparatorChar.ToString(), string.Empty);
                }
                return this.Letter;
            }
        }

        /// <summary>
        /// Refreshes this drive.
        /// Call this method whenever a {Drive} object was changed and you want the library view to update.
        /// </summary>

        public void Refresh()
        {
            // Raises only Name, so views bound to other Drive properties are not refreshed by this
            // call.
            OnPropertyChanged("Name");
        }

        public ObservableCollection<ILocationDirectory> ChildItems { get; set; }


    }
}
