using Oblatec.Core.DataAccess;
using static Oblatec.Core.DataAccess.Model.Datamodel;

namespace Oblatec.DbUp
{
    public partial class DbupDatamodel
    {
        
    }
}
