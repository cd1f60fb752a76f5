/*
 * Round-trips a login name and password through LoginKeyGener's LoginKey string, and checks that
 * GetLoginKeyGener returns null both for text that is not base64 and for base64 bytes that are not
 * a key.
 */
using ZalroVia.Business.SystemFramework;
using Xunit;

namespace ZalroVia.Business.Tests
{
	public class LoginKeyTests
	{
		[Fact]
		public void KeyGivesBackNameAndPasswordAndNoKeyGivesNull()
		{
			LoginKeyGener gener = LoginKeyGener.GetLoginKeyGener();
			gener.LoginName = "admin";
			gener.Password = "secret";

			LoginKeyGener back = LoginKeyGener.GetLoginKeyGener(gener.LoginKey);
			Assert.Equal("admin", back.LoginName);
			Assert.Equal("secret", back.Password);

			Assert.Null(LoginKeyGener.GetLoginKeyGener("not a key"));
			Assert.Null(LoginKeyGener.GetLoginKeyGener(System.Convert.ToBase64String(new byte[] { 1, 2, 3 })));
		}
	}
}
