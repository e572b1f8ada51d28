/*
 * Holds a URL together with a public token and a secret token.
 */
namespace Allabex.MCUB.Models
{
	public class TwitterPreAuthData
	{
		public string Url { get; set; }
		public string PublicToken { get; set; }
		public string SecretToken { get; set; }
	}
}
