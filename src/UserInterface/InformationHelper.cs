/*
 * Hides its interface at start and, on initialization, shows the runner's bundle version in a
 * label.
 */
namespace UserInterface
{
	using Debug = UnityEngine.Debug;

	public class InformationHelper : UserInterfaceHelper
	{
        public UILabel  Version;
        
        #region Unity Handlers 

		private void Start()
		{
			InterfaceObject.SetActive(false);
		}
		#endregion

        protected override void Initialize()
        {
            Version.text = Managers.Runner.BundleVersion;
        }
    }
}
