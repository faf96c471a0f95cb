using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Configuration
{
    /// <summary>
    /// The risk factor list with its defaults. A default that was never introduced before (a new
    /// program version may bring one) is appended to the list once and remembered as introduced.
    /// </summary>
    public class RiskFactorDefaultingListService : DefaultingListService<RiskFactorDescription>
    {
        public RiskFactorDefaultingListService(IPersistent<List<RiskFactorDescription>> persistent, List<RiskFactorDescription> defaultItems, IntroducedRiskFactorListService introducedRiskFactorListService)
            : base(persistent, defaultItems)
        {
            var introduced = introducedRiskFactorListService.Items;
            foreach (var item in defaultItems.Where(d => introduced.All(i => i.Text != d.Text)))
            {
                if (Items.All(i => i.Text != item.Text))
                {
                    Items.Add(new RiskFactorDescription { Code = item.Code, Text = item.Text });
                }

                introduced.Add(new CodeTextBase { Code = item.Code, Text = item.Text });
            }
        }
    }
}
