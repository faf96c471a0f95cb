using System.Collections.Generic;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Configuration
{
    /// <summary>
    /// The default risk factors that were once put into the risk factor list, kept so that each
    /// default is added only once: a default the user removed stays removed.
    /// </summary>
    public class IntroducedRiskFactorListService : ListService<CodeTextBase>
    {
        public IntroducedRiskFactorListService(IPersistent<List<CodeTextBase>> persistent)
            : base(persistent)
        {
        }
    }
}
