/*
 * Plain data holder that bundles a sidebar view model, a list of document tag view models and two
 * boolean flags.
 */
using System.Collections.Generic;
using BrideDor.ViewModels.Sidebar;
using MelmeFen.ViewModels.Tags;

namespace BrideDor.ViewModels
{
	public class EditsResult
	{
		public SidebarViewModel SidebarVm { get; set; }
		public List<DocTagViewModel> DocTags { get; set; }

		public bool InvalidLicense { get; set; }

		public bool Succeeded { get;set; }
	}
}
