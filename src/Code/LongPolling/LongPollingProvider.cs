/*
 * Defines the contract for long-polling event sources, which are set up through Initialize and
 * then asked through WaitForEvents for a user's events in a room.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace MVCMongo.Code.LongPolling
{
    public abstract class LongPollingProvider
    {
        public const int WAIT_TIMEOUT = 30000; //30sec

        public abstract IEnumerable<LongPollingEvent> WaitForEvents(int myUserId, string roomId, long timestamp, string connectionString, Controller controller);

        public abstract void Initialize();
    }
}
