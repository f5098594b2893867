/*
 * Loads a resource assembly at run time and exposes its strings, images and icons through static
 * calls. SMakeInstance builds the wrapper, and Load loads the DLL and constructs its resource
 * class with a culture. The wrapper is stored in the static SRes only after both steps succeed.
 * The static getters forward to SRes and return an empty string or null while no instance is
 * stored, and each private getter calls a named method on the constructed object by reflection
 * through the base class.
 */
namespace VeltaLio {
	using System;
	using System.Drawing;
	using System.Globalization;

	public class ResWrapper : BaseAssemblyWrapper {

		// Object
		public static ResWrapper SRes = null;

		// Make instance
		public static ResWrapper SMakeInstance(string iInstallDir, string iImagesDir, CultureInfo iCultureInfo) {
			ResWrapper aRes;
			try {
				aRes = new ResWrapper();
				aRes.mInstallDir = iInstallDir;
				aRes.mImageDir = iImagesDir;
				aRes.mCultureInfo = iCultureInfo;
				// A false Load throws here, and the catch below rewraps that exception, so callers
				// see the make failure with the load failure as its inner exception.
				if(!aRes.Load(iInstallDir + "\\ResAssembly.dll")) {
					throw new AppExceptions("jalsaLor3App", "Failed to load Res Object");
				}
			} catch (Exception e) {
				throw new AppExceptions("jalsaLor3App", "Failed to make Res Object", e);
			}
			// SRes is assigned only after Load has succeeded.
			SRes = aRes;
			return aRes;
		}

		// Resource Object
		private string mAssemblyAndClassName = "ResAssembly.Res";
		private string mImageDir;
		private string mInstallDir;
		private CultureInfo mCultureInfo;

		// Constructs, loads methods
		public ResWrapper() {
		}

		// Load
		public bool Load(String iDLLFile) {
			DebugLogger.SLogLine(this, 1, "Start Load");
			try {
				// Load the assembly
				bool aSuccess = LoadAssembly(iDLLFile);
				if (!aSuccess) {
					DebugLogger.SLogLine(this, 0, "End Load - load failure");
					return false;
				}
				// Create the object
				Type[] aTypes = new Type[] { typeof(CultureInfo)};
				// A null culture falls back to the current thread culture, which is passed to the
				// resource class's constructor that takes one CultureInfo.
				object[] aObjects = new object[] {mCultureInfo ?? CultureInfo.CurrentCulture};
				aSuccess = ConstructObject(mAssemblyAndClassName, aTypes, aObjects);
				if (!aSuccess) {
					Unload();
					DebugLogger.SLogLine(this, 0, "End Load - construct failure");
					return false;
				}
			} catch {
				Unload();
				DebugLogger.SLogLine(this, 0, "Load - throw failure");
				return false;
			}
			DebugLogger.SLogLine(this, 1, "End Load - success");
			return true;
		}

		// Unload
		public void Unload() {
			try {
				DestructObject(mAssemblyAndClassName);
				UnloadAssembly();
			} catch {
				DebugLogger.SLogLine(this, 1, "Unload - throw failure");
			}
			// Clears the shared static instance even when called on a wrapper other than SRes, so
			// later static getters return empty results.
			SRes = null;
		}

		// Static wrappers
		public  static string GetString(string iStringID) {
			if (SRes == null) return "";
			return SRes.getString(iStringID);
		}
		public  static Bitmap GetImage(string iImageFile) {
			if (SRes == null) return null;
			return SRes.getImage(iImageFile);
		}
		public  static System.Drawing.Icon GetIcon(string iIconFile) {
			if (SRes == null) return null;
			return SRes.getIcon(iIconFile);
		}

		// Normal wrapper
		// Get a string
		private string getString(string iStringID) {
			if (!IsValid()) return "";
			Type[] aTypes;
			object[] aObjects;
			object aObject;
			aTypes = new Type[] { typeof(String)};
			aObjects = new object[] { iStringID };
			aObject = CallMethod(mAssemblyAndClassName, "GetResString", aTypes, aObjects);
			if (aObject == null) return "";
			return aObject as String;
		}

		// Get an image
		private Bitmap getImage(string iImageFile) {
			// The image name is resolved against the image directory given to SMakeInstance before
			// it is passed to the resource assembly.
			string aImageFile = FileHelpers.AppendPath(mImageDir, iImageFile);
			if (!IsValid()) return null;
			Type[] aTypes;
			object[] aObjects;
			object aObject;
			aTypes = new Type[] { typeof(String)};
			aObjects = new object[] { aImageFile };
			aObject = CallMethod(mAssemblyAndClassName, "GetResImage", aTypes, aObjects);
			if (aObject == null) return null;
			return aObject as Bitmap;
		}

		// Get an icon
		private System.Drawing.Icon getIcon(string iIconFile) {
			string aIconFile = FileHelpers.AppendPath(mImageDir, iIconFile);
			if (!IsValid()) return null;
			Type[] aTypes;
			object[] aObjects;
			object aObject;
			aTypes = new Type[] { typeof(String)};
			aObjects = new object[] { aIconFile };
			aObject = CallMethod(mAssemblyAndClassName, "GetResIcon", aTypes, aObjects);
			if (aObject == null) return null;
			return aObject as System.Drawing.Icon;
		}
	}
}
