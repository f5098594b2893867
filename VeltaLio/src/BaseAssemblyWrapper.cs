/*
 * Loads an assembly from a file path by reflection, builds an instance of a named type from it and
 * calls methods on that instance by name. Subclasses call LoadAssembly, then ConstructObject, then
 * CallMethod as often as needed, then DestructObject and UnloadAssembly. Each step checks
 * mIsValid, and after construction also mObject. Failures come back as false or null, and
 * exceptions from loading, construction and invocation are swallowed.
 */
using System;
using System.Reflection;

namespace VeltaLio
{
	/// <summary>
	/// Summary description for BaseAssemblyWrapper.
	/// </summary>
	public class BaseAssemblyWrapper
	{
		private Assembly	mAssembly;
		private bool		mIsValid = false;
		private string		mAssemblyDLLFile = "";
		protected object	mObject;

		public BaseAssemblyWrapper()
		{
		}

		// Use this method to validate assembly
		public bool IsValid()
		{
			return mIsValid;
		}

		protected bool LoadAssembly(string		iAssemblyDLLFile)
		{
			// Asking again for the file already loaded returns the current state without loading
			// it again.
			if (mAssemblyDLLFile == iAssemblyDLLFile)
			{
				return mIsValid;
			}

			// Only one assembly is held at a time. A different file is refused with false until
			// UnloadAssembly clears mIsValid.
			if (mIsValid == true)
			{
				return false;
			}

			try
			{
				mAssembly = Assembly.LoadFrom(iAssemblyDLLFile);
				mAssemblyDLLFile = iAssemblyDLLFile;
				mIsValid = true;
			}
			catch
			{
			}
			return mIsValid;
		}

		protected bool ConstructObject(string iClass,
										Type[]	iTypes,
										object[] iParams)
		{
			if (mIsValid == false)
				return false;
			
			Type    typeToLoad  = null;
			Type[]  types       = mAssembly.GetTypes();
			for (int i = 0; i < types.Length && typeToLoad == null; i++)
			{
				// Type.ToString gives the namespace-qualified name, so iClass must be the full
				// name. The loop stops at the first match.
				if( types[i].ToString () == iClass )
				{
					// Found it
					typeToLoad = types[i];	
				}
			}
			if( typeToLoad == null )
			{
				// Did not find it
				return false;
			}

			try
			{
				ConstructorInfo ctor = typeToLoad.GetConstructor (iTypes);
				if( ctor == null )
					return false;

				mObject = ctor.Invoke (iParams);
				if (mObject != null)
					return true;
			}
			catch
			{
			}
			return false;
		}

		protected object CallMethod(string iClass,
									string iMethod,
									Type[] iTypes,
									object[] iParams)
		{
			if (mIsValid == false || mObject == null)
				return null;
			
			// iClass must name the exact runtime type that was constructed. A null return also
			// comes from a method that returns void or null.
			if (iClass != mObject.GetType().ToString ())
				return null;

			try
			{
				MethodInfo mi = mObject.GetType ().GetMethod (iMethod, iTypes);
				if( mi == null )
				{
					return null;
				}

				return mi.Invoke (mObject, iParams);
			}
			catch
			{
			}
			return null;
		}

		protected void DestructObject(string iClass)
		{
			if (mIsValid == false || mObject == null)
				return;
			
			if (iClass != mObject.GetType().ToString ())
				return;

			// Using just the following WILL NOT work immediately.  Garbage collection will take care of it later...
			// and possibly cause problems with the DLL
			mObject = null;
		}

		protected void UnloadAssembly()
		{
			if (mIsValid == false)
				return;

			mAssembly = null;
			mAssemblyDLLFile = null;
			mIsValid = false;
		}
	}
}
