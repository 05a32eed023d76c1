/*
 * Extends the tier chain to five objects linked by four relationships, with a matching SQL text
 * and a ToString that needs all five objects.
 */
using System.Data.Common;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects
{
    public class Tier5 : Tier4
    {
        /// <summary>
        /// indicates the rel between the top level item and the parent art
        /// </summary>
        public Rel.Rel rel4 { get; set; }

        /// <summary>
        /// the child art
        /// </summary>
        public Obj o5 { get; set; }
        /// <summary>
        /// returns the tier 5 string
        /// </summary>
        /// <returns></returns>
        public static string Sql()
        {
            // Uses the same join pattern as the Tier4 query plus r4 and o5, so rows come back only
            // where a full five-level parent-to-child path exists. The text ends with a line break
            // after the final join.
            return @"select 
o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e], 
r1.id [r1id], r1.idP [r1idP], r1.idC [r1idC], r1.rtA [r1rtA], r1.rtB [r1rtB], r1.rtC [r1rtC], r1.Seq [r1Seq], 
o2.id [o2id], o2.a [o2a], o2.b [o2b], o2.c [o2c], o2.d [o2d], o2.e [o2e], 
r2.id [r2id], r2.idP [r2idP], r2.idC [r2idC], r2.rtA [r2rtA], r2.rtB [r2rtB], r2.rtC [r2rtC], r2.Seq [r2Seq],
o3.id [o3id], o3.a [o3a], o3.b [o3b], o3.c [o3c], o3.d [o3d], o3.e [o3e],
r3.id [r3id], r3.idP [r3idP], r3.idC [r3idC], r3.rtA [r3rtA], r3.rtB [r3rtB], r3.rtC [r3rtC], r3.Seq [r3Seq],
o4.id [o4id], o4.a [o4a], o4.b [o4b], o4.c [o4c], o4.d [o4d], o4.e [o4e],
r4.id [r4id], r4.idP [r4idP], r4.idC [r4idC], r4.rtA [r4rtA], r4.rtB [r4rtB], r4.rtC [r4rtC], r4.Seq [r4Seq],
o5.id [o5id], o5.a [o5a], o5.b [o5b], o5.c [o5c], o5.d [o5d], o5.e [o5e]
from 
tblObj o1
inner join tblRel r1 on o1.id = r1.idP  
inner join tblObj o2 on o2.id = r1.idC  
inner join tblRel r2 on o2.id = r2.idP  
inner join tblObj o3 on o3.id = r2.idC  
inner join tblRel r3 on o3.id = r3.idP  
inner join tblObj o4 on o4.id = r3.idC 
inner join tblRel r4 on o4.id = r4.idP  
inner join tblObj o5 on o5.id = r4.idC 
";
        }
        public override string ToString()
        {
            // A null in any of the five object slots yields "invalid" rather than a partial path.
            // Otherwise the D values are joined with " - ", for example "A - B - C - D - E".
            if(o1 == null || o2 == null || o3 == null || o4 == null || o5 == null)
            {
                return "invalid";
            }
            return o1.D + " - " + o2.D + " - " + o3.D + " - " + o4.D + " - " +o5.D;
        }
    }
}
