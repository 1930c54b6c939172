/*
 * Exercises the XML codec, where objects are serialized with XMLEncoder.encode and parsed back
 * with XMLDecoder.ReadXml into an instance the caller supplies. The tests cover round trips of
 * flat and nested messages, omission of unset members and the per-member is...Set flags, alias
 * enum spellings, empty or malformed input, and tag-type detection of encoded text.
 */
using System.Collections.Generic;
using ApiMsg;
using AppMsg;
using CvEntitiesMsg;
using GALLANIX.MQ.Processor.Models;
using XmlManagedMsg;
using Xunit;

namespace GALLANIX.MQ.Processor.Tests
{
    public class XmlCodecTests
    {
        [Fact]
        public void MessagesSurviveEncodeAndDecodeIntoTheTargetPassedIn()
        {
            // The text holds markup and an escaped ampersand so escaping must survive;
            // subscriptionId is set to zero so its set flag must come from assignment, not a
            // non-default value; updateType combines two flags.
            var message = new PushMessage { messageStr = "<a b=\"1\">x &amp; y</a>", subscriptionId = 0, opType = SubscriptionType.SUBTYPE_ALERT, updateType = UpdateType.UPDATE_ALERT | UpdateType.UPDATE_ALERT_MSG };
            var target = new PushMessage();
            // Assert.Same proves ReadXml fills and returns the target it is given instead of
            // allocating a new object.
            Assert.Same(target, XMLDecoder.ReadXml(XMLEncoder.encode(message), target));
            Assert.Equal(message.messageStr, target.messageStr);
            Assert.True(target.issubscriptionIdSet);
            Assert.Equal(SubscriptionType.SUBTYPE_ALERT, target.opType);
            Assert.Equal(message.updateType, target.updateType);

            // Nested entities and lists exercise recursion; the list 42, 7 is out of numeric
            // order, so the later comparison also checks that element order is kept.
            var filter = new NotificationFilter
            {
                filterIds = new NotificationFilterIds { entityIds = new List<int> { 42, 7 } },
                client = new ClientEntity { clientId = 3, clientName = "c3" },
                jobNotificationFilter = new JobNotificationFilter { jobTypeList = new List<int> { 5 } },
                IDPInfo = new IdentityProviderInfo { type = CometContextType.SERVICE_COMMCELL, ServiceCommcell = new CommCellEntity { commCellName = "cs" } }
            };
            var decoded = (NotificationFilter)XMLDecoder.ReadXml(XMLEncoder.encode(filter), new NotificationFilter());
            Assert.Equal(new[] { 42, 7 }, decoded.filterIds.entityIds);
            Assert.Equal(new[] { 5 }, decoded.jobNotificationFilter.jobTypeList);
            Assert.Equal("c3", decoded.client.clientName);
            Assert.Equal(CometContextType.SERVICE_COMMCELL, decoded.IDPInfo.type);
            Assert.Equal("cs", decoded.IDPInfo.ServiceCommcell.commCellName);
        }

        [Fact]
        public void UnsetMembersAreLeftOutAndDecodedOnesSetTheirFlag()
        {
            // Members never assigned must not appear in the encoded text, whether a scalar id or
            // the logs list of an empty response.
            Assert.DoesNotContain("subscriptionId", XMLEncoder.encode(new PushMessage { userId = 1 }));
            Assert.DoesNotContain("commCellId", XMLEncoder.encode(new CommCellEntity { commCellName = "cs" }));
            Assert.DoesNotContain("logs", XMLEncoder.encode(new ReadLogFileResponse()));

            // Scalars are read from attributes, and decoding one marks its flag as set.
            var commCell = (CommCellEntity)XMLDecoder.ReadXml("<CvEntitiesMsg_CommCellEntity commCellId=\"2\" />", new CommCellEntity());
            Assert.True(commCell.iscommCellIdSet);
            Assert.Equal(2, commCell.commCellId);
            // A list is written as repeated child elements, each holding its value in a val
            // attribute, and entries come back in document order.
            var logs = (ReadLogFileResponse)XMLDecoder.ReadXml("<AppMsg_ReadLogFileResponse><logs val=\"line 1\" /><logs val=\"line 2\" /></AppMsg_ReadLogFileResponse>", new ReadLogFileResponse());
            Assert.True(logs.islogsSet);
            Assert.Equal(new[] { "line 1", "line 2" }, logs.logs);
        }

        [Fact]
        public void DecoderTakesAliasNamesAndEmptyElementsAndRefusesNonXml()
        {
            // Alternate enum spellings are accepted: NEW_COMET decodes to WebConsole and JOB to
            // JOBS.
            var message = (PushMessage)XMLDecoder.ReadXml("<ApiMsg_PushMessage targetConsole=\"NEW_COMET\" opType=\"JOB\" />", new PushMessage());
            Assert.Equal(NotificationTargetConsoleType.WebConsole, message.targetConsole);
            Assert.Equal(SubscriptionType.JOBS, message.opType);

            // An empty element still yields an object, with nested members left null.
            var filter = (NotificationFilter)XMLDecoder.ReadXml("<ApiMsg_NotificationFilter />", new NotificationFilter());
            Assert.NotNull(filter);
            Assert.Null(filter.filterIds);

            // Empty or malformed input yields null rather than an exception.
            Assert.Null(XMLDecoder.ReadXml("", new PushMessage()));
            Assert.Null(XMLDecoder.ReadXml("not <xml", new PushMessage()));
        }

        [Fact]
        public void OnlyALiveFeedListHasTheLiveFeedsTag()
        {
            var feeds = new LiveFeedListResp { feedsList = new List<AlertLiveFeed> { new AlertLiveFeed { liveFeedId = 1 } }, totalNoOfAlerts = 1 };
            // getTagType's result is compared by hash code with the TagTypes constant, which the
            // PushMessage encoding must not match.
            Assert.Equal(TagTypes.Endeavour_Notification_LiveFeedsList, XMLDecoder.getTagType(XMLEncoder.encode(feeds)).GetHashCode());
            Assert.NotEqual(TagTypes.Endeavour_Notification_LiveFeedsList, XMLDecoder.getTagType(XMLEncoder.encode(new PushMessage())).GetHashCode());
        }
    }
}
