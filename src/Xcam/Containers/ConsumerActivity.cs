/*
 * Wraps one consumer together with its demographic and region name so that it can be calculated
 * per period as an IActivity. Description and ToString identify it by region and consumer name.
 */
using Xcam.Consumers;
using Xcam.Demographics;
using Xcam.Markets;

namespace Xcam.Containers
{
    class ConsumerActivity : IActivity
    {
        public ConsumerActivity(Consumer consumer, Demographic demographic,
                                string regionName, Marketplace marketplace)
        {
            _consumer = consumer;
            _demographic = demographic;
            _regionName = regionName;
            _marketplace = marketplace;
        }

        public string Description
        {
            get { return _regionName + " " + _consumer.Name; }
        }

        public override string ToString()
        {
            return "ConsumerActivity: " + Description;
        }

        public void Calc(int period) {
            // A fresh account is created on each call and nothing keeps it, so national-account
            // results written by Operate are dropped once Calc returns.
            NationalAccount tempNationalAccount = new NationalAccount();

            if (period != 0) { // Skip period 0 because it depends on base year market prices, which we don't have.
                _consumer.Operate(tempNationalAccount, _demographic, null,
                                  _regionName, "", true, // "true" to record indexed demands.
                                  period);
            }
        }

        private Consumer _consumer;
        private Demographic _demographic;
        private string _regionName;
        private Marketplace _marketplace;
    }
} // namespace Xcam.Containers
