using System;
using System.Collections;

namespace SBOCSPClient
{
    /// <summary>
    /// Keeps an ordered list of client factories and hands out a client from the first one that
    /// accepts a location.
    /// </summary>
    public class TElOCSPClientManager : SBUtils.TSBDisposableBase
    {
        private ArrayList FFactoryList;
        
        public TElOCSPClientManager() : base()
        {
            FFactoryList = new ArrayList();
        }

        public override void Destroy()
        {
            object temp1 = FFactoryList;
            SBUtils.__Global.FreeAndNil(ref temp1);
            FFactoryList = (ArrayList)temp1;
            
            base.Destroy();
        }
        
        /// <summary>
        /// Locates a suitable OCSP client for the specified location.
        /// </summary>
        /// <param name="Location">The location the client must connect to.</param>
        /// <param name="Validator">The validator to be registered with the client.</param>
        /// <returns>A suitable OCSP client, if found, or null, if none were found.</returns>
        public TElOCSPClient FindOCSPClientByLocation(string Location, object Validator)
        {
            int i = 0;
            TElCustomOCSPClientFactory fact = null;
            TElOCSPClient result = null;
            // Order matters: factories are tried in registration order and the first that supports
            // the location wins, even if a later one also does.
            for (i = 0; i <= FFactoryList.Count - 1; i++)
            {
                // The list only ever receives factories through RegisterOCSPClientFactory, so the
                // cast is expected to succeed.
                fact = FFactoryList[i] as TElCustomOCSPClientFactory;
                if (fact.SupportsLocation(Location))
                {
                    // The first matching factory's answer is returned as is, even null; later
                    // factories are not consulted.
                    result = fact.GetClientInstance(Validator);
                    break;
                }
            }
            // Null when no factory is registered or none supports the location.
            return result;
        }

        /// <summary>
        /// Registers the specified factory.
        /// </summary>
        /// <param name="Factory">The factory to register.</param>
        public void RegisterOCSPClientFactory(TElCustomOCSPClientFactory Factory)
        {
            // Registering the same factory twice is ignored, so it appears once and keeps its
            // original position.
            if (FFactoryList.IndexOf(Factory) < 0)
            {
                FFactoryList.Add(Factory);
            }
        }

        /// <summary>
        /// Unregisters the specified factory.
        /// </summary>
        /// <param name="Factory">The factory to unregister.</param>
        public void UnregisterOCSPClientFactory(TElCustomOCSPClientFactory Factory)
        {
            // Removing a factory that was never registered has no effect.
            FFactoryList.Remove(Factory);
        }
    }
}
