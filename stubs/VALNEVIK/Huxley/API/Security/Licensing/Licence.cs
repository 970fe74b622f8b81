// Stand-in for the company file's licence. It is never activated: no setting or call here changes that.
using System;

namespace VALNEVIK.Huxley.API.Security.Licensing
{
    public class Licence
    {
        public Licence(Guid dataFileGuid)
        {
            DataFileGuid = dataFileGuid;
        }

        public Guid? DataFileGuid { get; }
        public bool IsActivated => false;
        public bool IsSampleFile => false;
        public bool IsTutorialFile => false;
    }
}
