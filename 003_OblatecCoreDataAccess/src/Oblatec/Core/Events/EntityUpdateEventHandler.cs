/*
 * Rebus handler for entity update events. Handle runs three steps in order: Decorate sets the
 * numeric before and after statuses, Process sends notifications, and Store, whose body is empty,
 * comes last. Only Request entities get notifications: an SMS to the recipient when the request
 * reaches Sent, and to the sender when it reaches Received. Each notification builds a transient
 * Subscription holding only the user ID and type, and sends the title text to that user ID.
 */
using Rebus.Handlers;
using Oblatec.Core.Infrastructure.Messaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Oblatec.Core.Events
{
    /// <summary>
    /// Handle notification of entities that have been updated
    /// 1. Decorate event object with "extra" computed properties
    /// 2. Fire notifications when requests are sent or received.
    /// </summary>
    public class EntityUpdateEventHandler :
           IHandleMessages<EntityUpdateEvent>
    {
        public static readonly string EVENT_QUEUE_NAME = "EVENT_QUEUE_NAME";
        
        private IEmailSender _emailSender;
        private ISmsSender _smsSender;

        public EntityUpdateEventHandler(IEmailSender emailSender, ISmsSender smsSender)
        {
            _emailSender = emailSender;
            _smsSender = smsSender;
        }

        public Task Handle(EntityUpdateEvent ev)
        {
            Decorate(ev);
            Process(ev);
            Store(ev);
            // All the work runs synchronously, and the handler then returns an already completed
            // task.
            return Task.CompletedTask;
        }

        private void Process(EntityUpdateEvent ev)
        {
            // Only an EClass of exactly "Request" is processed, and the cast in ProcessRequest
            // depends on this check.
            if (ev.Entity.EClass == "Request")
            {
                ProcessRequest(ev);
            }
        }

        private void ProcessRequest(EntityUpdateEvent ev)
        {
            var request = (DataAccess.Request)ev.Entity;

            // The Sent notice goes to the recipient and is skipped when RecipientID is blank.
            if (ev.Reached("Sent") && !String.IsNullOrWhiteSpace(request.RecipientID))
            {
                Notify(
                    GetSubscription(request.RecipientID, "RequestSent"),
                    String.Format("Request sent from {0} [{1}]", request.SentByID, request.ID),
                    "Request type: " + request.Type + "\r\nDescription: " + request.Description
                    );
            }

            // The Received notice goes to the sender, with no blank check on SentByID.
            if (ev.Reached("Received"))
            {
                Notify(
                    GetSubscription(request.SentByID, "RequestReceived"),
                    string.Format("Your request " + request.ID + " was received by " + request.RecipientID),
                    "Request type: " + request.Type + "\r\nDescription: " + request.Description
                    );
            }
        }

        private DataAccess.Subscription GetSubscription(string userID, string type)
        {
            // Builds a Subscription in memory from its arguments; it is not read from the
            // database.
            return new DataAccess.Subscription
            {
                UserID = userID,
                Type = type
            };
        }

        private void Notify(DataAccess.Subscription subscription, string title, string content)
        {
            // Only the subscription's UserID and the title go into the SMS; the content argument
            // is not sent.
            _smsSender.SendSmsAsync(subscription.UserID, title);
        }

        private void Decorate(EntityUpdateEvent ev)
        {
            // Converts the status names to numbers on the event itself, so these values are
            // already set when Process and Store run.
            ev.StatusNumericBefore = Status.Numeric(ev.StatusBefore);
            ev.StatusNumericAfter = Status.Numeric(ev.StatusAfter);
        }

        private void Store(EntityUpdateEvent ev)
        {
        }

        public void UpdateSubscriptionList(DataAccess.OblatecDBContext db)
        {
            foreach (var subscription in db.Subscriptions)
            {

            }
        }

        private class Filter
        {
            public string EntityClass { get; set; }
            public string Reached { get; set; }
            public Dictionary<string, string> Fields { get; set; }
        }

        private class Destination
        {
            public string Type { get; set; }
            public string UserID { get; set; }
            public string URL { get; set; }
        }

        private class Rule
        {
            public DataAccess.Subscription Subscription { get; set; }
            public Filter Filter { get; set; }
            public Destination Destination { get; set; }
        }
    }
}
