/*
 * Exposes the registration page address: the configured website path plus a fixed relative route.
 */
using GalaSoft.MvvmLight;

namespace BrideDor.ViewModels.Onboarding
{
	public class SignupViewModel : ViewModelBase
	{
		public string RegisterUrl
		{
			get { return PwaSettings.Instance.PwaWebsitePath + @"en/applogin/register?platform=win-office";}
		}
	}
}
