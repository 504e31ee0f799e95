using NoahSystemCS_SharedLib;

namespace UserManager
{
	/// <summary>
	/// Class describing the user rights and also the different names for the users, e.g. supervisor, administrator etc.
	/// </summary>
	public class UserRole
	{
		/// <summary>
		/// Holds no role and no rights, so HasRight returns false for every right.
		/// </summary>
		public UserRole()
		{
			RoleID = RoleID.RoleIDNone;
			RoleName = "";
			Rights = UserRights.UserNone;
		}

		public UserRole(Noah4UserRole role)
		{
			RoleID = role.RoleID;
			RoleName = role.Name;
			Rights = role.Rights;
		}

		public RoleID RoleID { get; set; }

		public string RoleName { get; set; }

		public UserRights Rights { get; set; }

		/// <summary>
		/// Check if a specific right is set for the state.
		/// </summary>
		/// <param name="ur">The right.</param>
		/// <returns>true on success else false.</returns>
		public bool HasRight(UserRights ur)
		{
			// True when any bit of ur is set in Rights. For a combined A|B, holding only A is
			// enough.
			return (ur & this.Rights) != 0;
		}
	}
}
