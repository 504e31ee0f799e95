/*
 * Holds one user's account data and its Role object as plain settable properties, which
 * UserManager reads and fills when users are stored, checked and listed.
 */
using System;

namespace UserManager
{
	/// <summary>
	/// A Noah user with its role.
	/// </summary>
	public class User
	{
		public int Id { get; set; }

		public string UserName { get; set; }

		public string Name { get; set; }

		public string Initials { get; set; }

		public string Password { get; set; }

		public UserRole Role { get; set; }

		public bool UserActive { get; set; }

		public DateTime CreateDate { get; set; }

		public DateTime LastChangedPswd { get; set; }

		public bool BusinessSystemSigning { get; set; }

		public string BusinessSystemUserID { get; set; }

		public Guid UserGUID { get; set; }
	}
}
