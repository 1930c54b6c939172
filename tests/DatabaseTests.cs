/*
 * Tests the data side of the processor: how SubscriptionManager filters and caches subscriptions,
 * and the stored procedure that lists clients with service commcell subscriptions. The first test
 * builds subscriptions for one user and then checks which of them each kind of PushMessage
 * selects. It also checks that new rows appear only after the cache refresh. The second test runs
 * the procedure through App_ExecuteSPExternCppSharp and decodes its XML answer.
 */
using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using AppMgrCppSharp;
using GALLANIX.WebServer.Services;
using XmlManagedMsg;
using Xunit;

namespace GALLANIX.MQ.Processor.Tests
{
    [Collection("Program")]
    public class DatabaseTests
    {
        [Fact]
        public void SubscriptionCacheJoinsSessionsAddsMobileAppsAndRefreshesAfterTheInterval()
        {
            int user = Db.NewId();
            // This subscription belongs to another user, so it must not appear in any result
            // below.
            Db.AddSubscription(Db.NewId(), SubscriptionType.EVENTS, "<ApiMsg_NotificationFilter>");
            int rest = Db.AddSubscription(user, SubscriptionType.EVENTS, console: DM2ClientType.REST_UNAUTHENTICATED_API_CLIENT, locale: 1033);
            int web = Db.AddSubscription(user, SubscriptionType.EVENTS, console: DM2ClientType.WEB_APP);
            Db.AddSubscription(user, SubscriptionType.JOBS);
            Db.AddMobileApp(user, DM2ClientType.ANDROID);
            var manager = new SubscriptionManager();

            var all = manager.GetSubscriptions(new PushMessage { userId = user, targetConsole = NotificationTargetConsoleType.EveryConsole }, SubscriptionType.EVENTS, false);
            // The three are the REST and web subscriptions and an entry for the Android mobile
            // app. The JOBS subscription has the wrong type and is left out.
            Assert.Equal(3, all.Count);
            NotifierSubscription restSubscription = all.Single(s => s.subscriptionId == rest);
            // An unauthenticated REST console is reported as REST_API_CLIENT and targets the web
            // console.
            Assert.Equal(DM2ClientType.REST_API_CLIENT, restSubscription.ConsoleType);
            Assert.Equal("user" + user, restSubscription.username);
            Assert.Equal(NotificationTargetConsoleType.WebConsole, restSubscription.targetConsoleType);
            NotifierSubscription mobile = all.Single(s => s.targetConsoleType == NotificationTargetConsoleType.MobileApp);
            Assert.Equal(DM2ClientType.ANDROID, mobile.ConsoleType);

            // With the last argument true and a subscriptionId given, only that subscription is
            // returned.
            var direct = manager.GetSubscriptions(new PushMessage { userId = user, subscriptionId = web, targetConsole = NotificationTargetConsoleType.WebConsole }, SubscriptionType.EVENTS, true);
            Assert.Equal(web, direct.Single().subscriptionId);
            var localized = manager.GetSubscriptions(new PushMessage { userId = user, locale = 1033, targetConsole = NotificationTargetConsoleType.WebConsole }, SubscriptionType.EVENTS, true);
            // Only the REST subscription was created with locale 1033, so it alone matches.
            Assert.Equal(rest, localized.Single().subscriptionId);
            var localizedEverywhere = manager.GetSubscriptions(new PushMessage { userId = user, locale = 1033, targetConsole = NotificationTargetConsoleType.EveryConsole }, SubscriptionType.EVENTS, true);
            // Across every console, locale 1033 selects the REST subscription plus an entry with
            // subscription id 0. The descending sort makes the comparison independent of the order
            // the manager returns them, as long as the REST id is above 0.
            Assert.Equal(new[] { rest, 0 }, localizedEverywhere.Select(s => s.subscriptionId).OrderByDescending(id => id));

            int added = Db.AddSubscription(user, SubscriptionType.EVENTS);
            var webOnly = new PushMessage { userId = user, targetConsole = NotificationTargetConsoleType.WebConsole };
            // The subscription added after the cache was filled stays invisible until the refresh
            // below.
            Assert.DoesNotContain(manager.GetSubscriptions(webOnly, SubscriptionType.EVENTS, false), s => s.subscriptionId == added);
            Db.WaitForCacheRefresh();
            Assert.Contains(manager.GetSubscriptions(webOnly, SubscriptionType.EVENTS, false), s => s.subscriptionId == added);
        }

        [Fact]
        public void ServiceCommcellProcedureAnswersTheDistinctClientsOfItsSubscriptions()
        {
            int qClientId = Db.AddSubscription(Db.NewId(), SubscriptionType.SERVICE_COMMCELL);
            using (var db = new CommServDBORMContext())
            {
                // A second subscription with the same QclientId checks that the procedure returns
                // each client only once.
                db.AppNotificationSubscription.Add(new AppNotificationSubscription { SubscriptionId = Db.NewId(), Type = (int)SubscriptionType.SERVICE_COMMCELL, QclientId = qClientId });
                db.SaveChanges();
            }
            int jobsClient = Db.AddSubscription(Db.NewId(), SubscriptionType.JOBS);
            string response = "";

            using (var procedure = new App_ExecuteSPExternCppSharp())
            {
                Assert.Equal((int)Error_Code.ERR_SUCCESS, procedure.executeStoredProcedure((uint)EVX_Proc_Definitions.TMMGR_GET_WEBCONSOLES_SUPPORTING_SERVICE_COMMCELL_PROPERTIES, "", ref response));
                // An unknown procedure number fails. It also receives response by ref, so the
                // parse below relies on it leaving the first call's XML usable.
                Assert.NotEqual((int)Error_Code.ERR_SUCCESS, procedure.executeStoredProcedure(999, "", ref response));
            }
            List<int> clients = ((GetServiceCommcellPropertiesSubscriptionResponse)XMLDecoder.ReadXml(response, new GetServiceCommcellPropertiesSubscriptionResponse())).qClientIdList;
            // Exactly one entry, the shared client, proves the duplicate was collapsed and the
            // JOBS subscription's client left out.
            Assert.Single(clients, qClientId);
            Assert.DoesNotContain(jobsClient, clients);
        }
    }
}
