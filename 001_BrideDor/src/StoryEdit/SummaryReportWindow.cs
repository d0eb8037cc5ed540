using log4net.Repository.Hierarchy;
using ProWritingAid.SDK.Client;
using ProWritingAid.SDK.Model;
using PWA.UI;
using BrideDor.PwaService;


namespace BrideDor.StoryEdit
{
}
