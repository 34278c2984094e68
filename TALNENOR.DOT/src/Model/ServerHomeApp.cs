/*
 * Configures the base class by passing fixed constant values to the ApplicationBase constructor.
 */
namespace TALNENOR.DOT.Model
{
  public class ServerHomeApp : ApplicationBase
  {
    public ServerHomeApp() : base(9, "OutageApp", "1.0", "TALNENOR.DOT.App.Switch", "TALNENOR.DOT.Outage.Model.DBConn") {}
  }
}
