using log4net.Repository.Hierarchy;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using PRITENO.UI;
using BrideDor.PwaService;


namespace BrideDor.StoryEdit
{
}
