/*
 * Adds a third relationship and a fourth object to the tier chain. It supplies the SQL that reads
 * four objects linked parent to child through three relationship rows, and a ToString that needs
 * all four objects.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects
{
    public class Tier4 : Tier3
    {
        /// <summary>
        /// indicates the rel between the top level item and the parent art
        /// </summary>
        public Rel.Rel rel3 { get; set; }

        /// <summary>
        /// the child art
        /// </summary>
        public Obj o4 { get; set; }
        /// <summary>
        /// returns the tier 4 sql string
        /// </summary>
        /// <returns></returns>
        public static string Sql()
        {
            // Each join walks one step down: a rel row whose idP is the current object leads
            // through idC to the next object. Inner joins drop any chain shorter than four.
            // Columns carry their o or r level prefix so the levels stay apart.
            return @"select 
o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e], 
r1.id [r1id], r1.idP [r1idP], r1.idC [r1idC], r1.rtA [r1rtA], r1.rtB [r1rtB], r1.rtC [r1rtC], r1.Seq [r1Seq], 
o2.id [o2id], o2.a [o2a], o2.b [o2b], o2.c [o2c], o2.d [o2d], o2.e [o2e], 
r2.id [r2id], r2.idP [r2idP], r2.idC [r2idC], r2.rtA [r2rtA], r2.rtB [r2rtB], r2.rtC [r2rtC], r2.Seq [r2Seq],
o3.id [o3id], o3.a [o3a], o3.b [o3b], o3.c [o3c], o3.d [o3d], o3.e [o3e],
r3.id [r3id], r3.idP [r3idP], r3.idC [r3idC], r3.rtA [r3rtA], r3.rtB [r3rtB], r3.rtC [r3rtC], r3.Seq [r3Seq],
o4.id [o4id], o4.a [o4a], o4.b [o4b], o4.c [o4c], o4.d [o4d], o4.e [o4e]
from 
tblObj o1
inner join tblRel r1 on o1.id = r1.idP  
inner join tblObj o2 on o2.id = r1.idC  
inner join tblRel r2 on o2.id = r2.idP  
inner join tblObj o3 on o3.id = r2.idC  
inner join tblRel r3 on o3.id = r3.idP  
inner join tblObj o4 on o4.id = r3.idC ";
        }
        public override string ToString()
        {
            // Any missing object yields "invalid"; otherwise the result is like "A - B - C - D".
            if(o1 == null || o2 == null || o3 == null || o4 == null)
            {
                return "invalid";
            }
            return o1.D + " - " + o2.D + " - " + o3.D + " - " + o4.D;
        }
    }
}
