/*
 * Named tuple holding a Team alongside a Rel_Client_Team and a Rel_Project_Team as one value.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple3_TeamRel_Client_TeamRel_Project_Team : System.Tuple<Team,Rel_Client_Team,Rel_Project_Team>
    {
        public Tuple3_TeamRel_Client_TeamRel_Project_Team(Team item1, Rel_Client_Team item2, Rel_Project_Team item3) : base(item1, item2, item3) { }
    }
}
