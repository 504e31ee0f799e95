using log4net;
using NoahSystemCS_SharedLib;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UserManager.ViewModel
{
	/// <summary>
	/// The logon checks of the user login control that the verify dialog and UserManager share.
	/// </summary>
	public static class UserLoginControlViewModel
	{
		/// <summary>
		/// Finds the Windows (Active Directory) user, null meaning the current one: its keys for single sign-on, the account name first,
		/// and the highest Noah role whose configured group it is in (Undefined when none). False when the lookup fails.
		/// </summary>
		public static bool GetActiveDirectoryUser(out string[] principalValues, out RoleID role, LoginSystemInf loginSystemInf, WindowsIdentity identity = null)
		{
			principalValues = new string[0];
			role = RoleID.Undefined;
			try
			{
				identity = identity ?? WindowsIdentity.GetCurrent();
				WindowsPrincipal principal = new WindowsPrincipal(identity);
				principalValues = new[] { identity.Name };
				role = HighestConfiguredRole(loginSystemInf, principal.IsInRole) ?? RoleID.Undefined;
				l.log.DebugFormat("UserLoginControlViewModel.GetActiveDirectoryUser: user='{0}' role={1}", identity.Name, role);
				return true;
			}
			catch (Exception ex)
			{
				l.log.ErrorFormat("UserLoginControlViewModel.GetActiveDirectoryUser: Exception caught: {0}", ex);
				return false;
			}
		}

		/// <summary>
		/// The highest role whose configured group (not null or empty) isInGroup holds; null when none.
		/// </summary>
		private static RoleID? HighestConfiguredRole(LoginSystemInf loginSystemInf, Func<string, bool> isInGroup)
		{
			if (!string.IsNullOrEmpty(loginSystemInf.RoleOrGroupAdministrator) && isInGroup(loginSystemInf.RoleOrGroupAdministrator))
				return RoleID.Administrator;
			if (!string.IsNullOrEmpty(loginSystemInf.RoleOrGroupLevel1User) && isInGroup(loginSystemInf.RoleOrGroupLevel1User))
				return RoleID.Level1User;
			if (!string.IsNullOrEmpty(loginSystemInf.RoleOrGroupLevel2User) && isInGroup(loginSystemInf.RoleOrGroupLevel2User))
				return RoleID.Level2User;
			return null;
		}

		/// <summary>
		/// Matches one role or group claim of an OpenID token against the configured groups; returns the higher of current and the match.
		/// </summary>
		public static RoleID GetProviderType(LoginSystemInf loginSystemInf, string claim, RoleID current, out RoleID? match)
		{
			match = HighestConfiguredRole(loginSystemInf, group => RoleOrGroupCompare(claim, group));
			return match.HasValue ? DetermineProviderType(match.Value, current) : current;
		}

		private static bool RoleOrGroupCompare(string userRoleOrGroup, string noahRoleOrGroup)
		{
			return userRoleOrGroup.Replace("{", "").Replace("}", "").ToLowerInvariant().Trim().EndsWith(noahRoleOrGroup.Replace("{", "").Replace("}", "").ToLowerInvariant().Trim());
		}

		/// <summary>
		/// The higher of two roles: Administrator, Level1User, Level2User, then Undefined (or none).
		/// </summary>
		public static RoleID DetermineProviderType(RoleID matched, RoleID current)
		{
			return Rank(matched) > Rank(current) ? matched : current;
		}

		private static int Rank(RoleID role)
		{
			switch (role)
			{
				case RoleID.Administrator:
					return 3;
				case RoleID.Level1User:
					return 2;
				case RoleID.Level2User:
					return 1;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Asks the Azure AD Graph of the authority's tenant whether the user is a member of the group. False for no group or a failed call.
		/// </summary>
		public static bool IsMemberOfGroupFromAzureAdGraph(string authority, string accessToken, string userObjectId, string group)
		{
			if (string.IsNullOrEmpty(group))
				return false;
			try
			{
				string groupId = group.Replace("{", "").Replace("}", "").Trim();
				string tenant = new Uri(authority).Segments.Last().Trim('/');
				using (HttpClient client = new HttpClient())
				{
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
					string body = JsonConvert.SerializeObject(new { groupIds = new[] { groupId } });
					HttpResponseMessage response = client.PostAsync("https://graph.windows.net/" + tenant + "/users/" + userObjectId + "/checkMemberGroups?api-version=1.6",
						new StringContent(body, Encoding.UTF8, "application/json")).Result;
					response.EnsureSuccessStatusCode();
					JArray memberGroups = (JArray)JObject.Parse(response.Content.ReadAsStringAsync().Result)["value"];
					return memberGroups.Any(g => string.Equals((string)g, groupId, StringComparison.OrdinalIgnoreCase));
				}
			}
			catch (Exception ex)
			{
				l.log.ErrorFormat("UserLoginControlViewModel.IsMemberOfGroupFromAzureAdGraph: Exception caught: {0}", ex);
				return false;
			}
		}
	}
}
