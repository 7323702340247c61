/*
 * Abstract store of one book's annotations, with operations to add, delete, list, retitle, export
 * and save them. The static factory builds the only concrete manager shown here, an MBPFile, from
 * an annotation file name and values parsed from the book GUID.
 */
using System;
using com.selvano.common.filesystem;
using com.selvano.common.library.reader.book;
using com.selvano.common.log;
namespace com.selvano.common.library.reader
{
    public abstract class AnnotationManager
    {
        protected internal AnnotationManager()
        {
        }

        public abstract AnnotationItem add(AnnotationExport annotationExport);

        public abstract bool delete(AnnotationExport annotationExport);

        public abstract bool delete(AnnotationItem annotation);

        public abstract AnnotationItem[] getAll();

        public abstract AnnotationExport getAnnotationExport(AnnotationItem annotation);

        public abstract bool modifyTitle(AnnotationItem annotation, string title);

        public abstract bool saveFile();

        /// <summary>
        /// Asks MobiFileHeader for an id and a PDB name from the GUID. It logs and returns null if
        /// parsing throws FormatException or no name results, so callers must check for null.
        /// </summary>
        public static AnnotationManager getAnnotationManager(PDBFactory pdbFactory, string annotationFileName, string bookGUID)
        {
            int annotationRandomId;
            string pdbName;
            try
            {
                annotationRandomId = MobiFileHeader.getRandomId(bookGUID);
                pdbName = MobiFileHeader.getPdbName(bookGUID);
            }
            catch (FormatException e)
            {
                Log.log(Log.ERROR, "invalid GUID", e);
                return null;
            }
            if (pdbName == null)
            {
                Log.log(Log.ERROR, "invalid GUID");
                return null;
            }
            return  new MBPFile(pdbFactory, annotationFileName, annotationRandomId, pdbName);
        }
    }
}
