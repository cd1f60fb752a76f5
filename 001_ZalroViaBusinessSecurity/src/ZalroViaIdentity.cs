using System;
using System.Security.Principal;

namespace ZalroVia.Business.Security
{
	/// <summary>
	/// ZalroVia's identity class.
	/// Generic identity. The IIdentity interface is used with principal-based security to
	/// represent the entity, that is, the user, on whose behalf the code is running.
	/// Principal-based security is a 
	/// model of security based on the current principal, represented by an object that implements the IPrincipal interface. An identity and a principal are
	///  closely linked.
	///  For example, a Windows-based principal can make use of a Windows-based identity.
	/// GenericIdentity object for non-Windows-based applications.
	/// </summary>
	[Serializable]
	public class ZalroViaIdentity : IIdentity 
	{
		#region private fields

		private string	_Name;
		private string	_AuthenticationType;
		/// <summary>
		/// Stays false unless the internal constructor sets it, so an identity built with the
		/// public constructor is never authenticated.
		/// </summary>
		private	bool	_IsAuthenticated = false;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor for Form Authentication
		/// </summary>
		public ZalroViaIdentity()
		{
			// Only the public constructor sets the authentication type; the internal constructor
			// leaves it null and the name is null here.
			_AuthenticationType = "Form";
		}

		/// <summary>
		/// Callers inside this assembly choose the authenticated flag; AuthenticationType is left
		/// null on this path.
		/// </summary>
		internal ZalroViaIdentity(string name, bool isAuthenticated)
		{
			_Name = name;
			_IsAuthenticated = isAuthenticated;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The name of the current principal.
		/// Cann't override
		/// </summary>
		public string Name 
		{
			get
			{
				return _Name;
			}
		}

		/// <summary>
		/// Indicates whether the user has been authenticated.
		/// Cann't override
		/// </summary>
		/// True if the user was authenticated; otherwise, false.
		/// The default is false.
		/// 
		public bool IsAuthenticated
		{
			get
			{
				return _IsAuthenticated;
			}
		}

		/// <summary>
		/// The type of authentication used. 
		/// Cann't override
		/// </summary>
		public string AuthenticationType 
		{
			get 
			{
				return _AuthenticationType;
			}
		}

		#endregion


	}
}
