/*
 * Serves the program's strings, images and icons from its own assembly: the three typed getters
 * share one ResourceManager, while GetEmbeddedIcon reads icon files embedded directly in the
 * assembly.
 */
namespace ALVORIA.TI.TAPI2CallOut.Controller {
	using System;
	using System.Reflection;
	using System.Drawing;
	using System.Resources;

	/// <summary>
	/// Summary description for RessourceController.
	/// </summary>
	public class RessourceController {
		/// <summary>
		/// Built once, on first use of the class, and shared by all typed getters; a name it cannot
		/// find comes back as null rather than throwing.
		/// </summary>
		internal static System.Resources.ResourceManager rm 
			= new System.Resources.ResourceManager(   "ALVORIA.TI.TAPI2CallOut.Type", 
				System.Reflection.Assembly.GetExecutingAssembly());

		public RessourceController() {}

		public static string GetRessourceString(string strName) {
			return rm.GetString(strName);
		} //GetRessourceString

		public static Image GetRessourceImage(string strName) {
			return (System.Drawing.Image) rm.GetObject(strName);
		} //GetRessourceImage
			
		public static System.Drawing.Icon GetRessourceIcon(string strName) {
			return (System.Drawing.Icon) rm.GetObject(strName);
		} //GetRessourceIcon

		public static System.Drawing.Icon GetEmbeddedIcon(string inName) {
			string[] resNames = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
			bool isResourceFound = false;

			string resName = inName;
			// The match ignores case and adds the namespace prefix, so "phone.ico" finds
			// "ALVORIA.TI.TAPI2CallOut.Phone.ico"; the stored spelling is then used to open the
			// stream.
			for (int i = 0; i < resNames.Length; i++) {
				if (resNames[i].ToUpper() == ("ALVORIA.TI.TAPI2CallOut." + inName).ToUpper()) {
					isResourceFound = true;
					resName = resNames[i];
					break;
				}//if
			}//for i

			if (!isResourceFound) {
				return null;
			}//if			

			// Picks the 16x16 size from the icon stream.
			Icon icon = new Icon( System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resName), 16, 16 );
			return icon;		
		} //GetEmbeddedIcon

	} //RessourceController
}
