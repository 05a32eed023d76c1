using System.Linq;

namespace Telbevex.Base
{
	public static class TelbevexConstants
	{
		/// <summary>
		/// User roles for the server-side combinations of rights a user has. This defines what they see and navigate and matches in role.
		/// Roles 4's obsolete as of V3 (All-roles in V3 sent p_role=5, but the new mobile JS code from V3.5.3.27, sends 1, 2 or 3 if a team membership is applicable).
		/// If no team membership 1, 2 or 3 reset to PCA/PC/PEx for devices which won't support Team concepts.
		/// </summary>
		public enum TelbevexRoles
		{
			None = 0,
			/// <summary>
			/// The numeric values are what the server sends and receives, so they must not be
			/// renumbered. The declaration order does not matter.
			/// </summary>
			TLA = 6,    // All of the below roles for a Team: TL + TLO + TM (added V3.7/i15, but Mobilr doesn't receive its membership role until Team Menu opened, so not used there yet). 
			TL = 2,     // Can plan a Team activity then assign it, and review it after team completion, can create activities within the team or no more
						// optionally has access to all team plans for review if TeamMember_TLView team attribute is ticked 
		
			TM = 3,     // Can view and update status on any existing activities assigned to them (within team tree), but can't plan. 
						// If 'Users can edit Original Plan' TAtt is also ticked and status is not completed or limbo, they can modify any attributes.

			TV = 9,     // Has SyncProviderRole of VTeam = 11. Can view any activity plan in any team project they have this role. But can't assign themselves to an activity.
        
			PCA = 5,    // All of the below roles for a Project: PC + PCx (X='x' for example, y, z)

			PC = 1,     // Is Project Control - full control over all planning and assignments. Also can view completion of team activities.

			PE = 7,     // Can post and review his activities completed within a team (6 'TCompleteandReview' status). All below are planned by PC's in associated Team.
						// But can't assign himself to an activity. If PC or TL (or admins TLA or PCA) role they're given PE role automatically for a new project.
			PV = 8,     // Is always a Project role (SyncProviderRole of VAct = 10) - Project Viewer.
 
		}



		/// <summary>
		/// PC, PCA, PE and PV are the project-level roles, the same set GetStatesForRole_AE sends
		/// to the project buckets.
		/// </summary>
		public static bool HasProjectAccess(TelbevexConstants.TelbevexRoles role)
		{
			switch (role)
			{
				case TelbevexConstants.TelbevexRoles.PC:
				case TelbevexConstants.TelbevexRoles.PCA:
				case TelbevexConstants.TelbevexRoles.PE:
				case TelbevexConstants.TelbevexRoles.PV:
					return true;
			}

			return false;
		}


		/// <summary>
		/// TL, TM, TLA and TV are the team-level roles. None returns false from both this and
		/// HasProjectAccess.
		/// </summary>
		public static bool HasTeamAccess(TelbevexConstants.TelbevexRoles role)
		{
			if (role == TelbevexConstants.TelbevexRoles.TL ||
				role == TelbevexConstants.TelbevexRoles.TM ||
				role == TelbevexConstants.TelbevexRoles.TLA ||
				role == TelbevexConstants.TelbevexRoles.TV)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Constants in this class sent to server and used there only, so these don't change
		/// and are exposed in version information which can be reverified.
		/// </summary>
		public enum TelbevexAppComponent
		{
			App_Desktop = 1,
			App_Mobile = 2,
			App_Admin = 3
		}
	

		/// <summary>
		///   Delimiters for data bundles.
		/// </summary>
		public static string Delim1 = "!@d@!";			// For separating other properties on a SaveChanges event bundle
		public static string Delim2 = "!@e@!";			// Non-ambiguous delim for mobile app to know to strip off the asterisks when inserting the original value + date stamp when drafting a new entry

    }
}
