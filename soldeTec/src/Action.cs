/*
 * Points an ActionBase store at the file action.xml under the shared data path.
 */
using System;

namespace soldeTec
{
    public class Action:ActionBase
    {
        public Action()
        {
            iFileXName = "action.xml";
            mDSName = "ActionDS";

            mXFile = VeltaLio.FileHelpers.AppendPath(sydeTixData.msDataPath, iFileXName);
        }

    }

}
