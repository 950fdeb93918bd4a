/*
 * Settlement modes with explicit values, where Trial is 0 and therefore the default.
 */
using System;

namespace GallaVio.Licences.Enum
{
    public enum ESettlementMode
    {
        Trial = 0,
        PoolSeatDays = 1,
        GitHubMarketplace = 2,
        PaymentApi = 3,
        AtlassianMarketplace = 4
    }
}
