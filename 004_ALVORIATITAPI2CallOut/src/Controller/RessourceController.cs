namespace ALVORIA.TI.TAPI2CallOut.Controller {
	using System;
	using System.Reflection;
	using System.Drawing;
	using System.Resources;

	/// <summary>
	/// Summary description for RessourceController.
	/// </summary>
	public class RessourceController {
		internal static System.Resources.ResourceManager rm 
			= new System.Resources.ResourceManager(   "ALVORIA.TI.TAPI2CallOut.Type", 
				System.Reflection.Assembly.GetExecutingAssembly());

		public RessourceController() {}

		public static string GetRessourceString(string strName) {
			string inName = rm.GetString(strName);
			return inName;
		} //GetRessourcesString

		public static Image GetRessourceImage(string strName) {
			Image inName = (System.Drawing.Image) rm.GetObject(strName);
			return inName;
		} //GetRessourceImage
			
		public static System.Drawing.Icon GetRessourceIcon(string strName) {
			Icon inName = (System.Drawing.Icon) rm.GetObject(strName);
			return inName;
		} //GetRessourceIcon

		public static System.Drawing.Icon GetEmbeddedIcon(string inName) {
			string[] resNames = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
			bool isAssemblyMissing = false;

			string resName = inName;
			for (int i = 0; i < resNames.Length; i++) {
				if (resNames[i].ToUpper() == ("ALVORIA.TI.TAPI2CallOut." + inName).ToUpper()) {
					isAssemblyMissing = true;
					resName = resNames[i];
					break;
				}//if
			}//for i

			if (!isAssemblyMissing) {
				return null;
			}//if			

			Icon icon = new Icon( System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resName), 16, 16 );
			return icon;		
		} //GetEmbeddedIcon

	} //RessourceController
}
