/*
 * Points an ActionBase store at actionuser.xml in the shared data path, under its own data-set
 * name.
 */
namespace soldeTec
{
    public class ActionUser:ActionBase
    {
        public ActionUser()
        {
            iFileXName = "actionuser.xml";
            mDSName = "ActionUserDS";
            mXFile = VeltaLio.FileHelpers.AppendPath(sydeTixData.msDataPath, iFileXName);
        }
    }
}
