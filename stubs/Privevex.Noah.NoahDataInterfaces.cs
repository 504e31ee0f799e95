// Stand-in for the maker's Privevex.Noah.NoahDataInterfaces: the command that UserManager hands to the Noah server.
namespace Privevex.Noah.NoahDataInterfaces
{
	public enum Noah4SystemCommandEnum
	{
		ValidateUser,
		ValidateUserSingleSignOn,
		ManageSingleSignOnID,
		GetSingleSignOnID,
		GetUserRoles,
		GetDefaultUserRoles,
		GetUserRole,
		GetUserRoleFromUserID,
		PutUserRole,
		GetUsers,
		GetUser,
		PutUser,
		DeleteUser,
	}

	public class Noah4SystemCommand
	{
		public Noah4SystemCommandEnum Command;
		public object Data;
	}
}
