using System;
using com.selvano.common.log;
using com.selvano.common.filesystem;
using com.selvano.common.library.reader.book;

namespace com.selvano.common.library.reader.annotations
{
    public class RecordComparatorForAnnotations : RecordComparator
    {
        /// <summary>
        /// Orders annotation records: BPAR records first, everything that is not BKMK next, and
        /// BKMK marks last.
        /// </summary>
        public virtual int compare(sbyte[] rec1, sbyte[] rec2)
        {
            Log.log(Log.ERROR, rec1 == null || rec2 == null, "record must be not null !!");

            /*determine the type of record (BPAR first) */
            int rec1_type = ByteDataInputStream.readInt(rec1, 0, true);
            int rec2_type = ByteDataInputStream.readInt(rec2, 0, true);

            // When both records are BPAR this returns -1 either way, so the result is not
            // symmetric for that pair.
            if (rec1_type == 0x42504152 /*BPAR*/ )
                return -1;
            if (rec2_type == 0x42504152) /*BPAR*/
                return 1;


            if (rec1_type == 0x424B4D4B /*BKMK*/ ||
                rec2_type == 0x424B4D4B /*BKMK*/)
            {
                if ((rec1_type != 0x424B4D4B /*BKMK*/ ) && (rec2_type == 0x424B4D4B /*BKMK*/))
                    return -1;
                if ((rec1_type == 0x424B4D4B /*BKMK*/ ) && (rec2_type != 0x424B4D4B /*BKMK*/))
                    return 1;
                Log.log(Log.ERROR, rec1_type != 0x424B4D4B || rec2_type != 0x424B4D4B, "error");


                /*at this point, the 2 records are mark (OR it's an assertion failure and it should be stopped).*/
                Annotation mark1;
                Annotation mark2;
                try
                {
                    mark1 = new Annotation(rec1);
                    mark2 = new Annotation(rec2);
                }
                catch (Exception)
                {
                    Log.log(Log.ERROR, "file is not good formated");
                    return 0;
                }

                /*determine if one (only) is defined by user*/
                bool is_explic1 = ((mark1.getType() & 64) != 0);
                bool is_explic2 = ((mark2.getType() & 64) != 0);
                /*if yes, implicit always first*/
                if (is_explic1 != is_explic2)
                {
                    if (is_explic1)
                        return 1;
                    return -1;
                }

                int mark1_begin;
                int mark2_begin;
                // Explicit marks are ordered by page first and then by begin position. Implicit
                // marks are ordered by begin position only.
                if (is_explic1)
                {
                    /*at this point, both are explicit*/
                    mark1_begin = mark1.getPage();
                    mark2_begin = mark2.getPage();
                    if (mark1_begin < mark2_begin)
                        return -1;
                    if (mark1_begin > mark2_begin)
                        return 1;
                }


                /*at this point, either they are implicit AND/OR they are explicit for the same page*/
                mark1_begin = mark1.getBegin();
                mark2_begin = mark2.getBegin();
                if (mark1_begin < mark2_begin)
                    return -1;
                if (mark1_begin > mark2_begin)
                    return 1;
            }

            return 0;
        }
    }
}
