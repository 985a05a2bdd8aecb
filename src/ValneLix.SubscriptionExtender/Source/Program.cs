/*
 * Extends a subscription by releasing a request activity that is waiting on a subscription end
 * date. Main initiates the activity from its arguments, checks mandatory inputs, and runs DoIt.
 * DoIt locates a waiting sibling request activity of the same service instance, writes the
 * NewSubscriptionEndDate input into its SubscriptionEndDate parameter and the matching instance
 * attribute, then saves both changes together. Each failure path records a FAILED result, and an
 * unhandled exception is logged before FAILED is recorded.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using Snow.ValneLix.Domain;
using Snow.ValneLix.Activity;

namespace Snow.ValneLix.Activities
{
    class SubscriptionExtender : Activity
    {
        #region RequestHandler specific properties

        #region Additional InputParameters

        /// <summary>
        /// Stored via ToString(), so its text form follows the current culture.
        /// </summary>
        public static DateTime NewSubscriptionEndDate { get; set; }

        #endregion

        #region Additional OutputParameters
        #endregion

        #endregion

        #region RequestHandler methods

        /// <summary>
        /// Steps run in order: Initiate, validation, DoIt, then outputs and COMPLETED. A false from
        /// Initiate returns without saving a result here, and a false from DoIt returns because
        /// DoIt has already saved FAILED.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
            
                Log(EventLogEntryType.Information, "Program started.", typeof(SubscriptionExtender));

                string location = Assembly.GetExecutingAssembly().Location;
                if (!Initiate(args, location, typeof(SubscriptionExtender))) return;

                if (!ValidateMandatoryArgs(typeof(SubscriptionExtender)))
                {
                    SaveResult(RequestActionStatus.FAILED, typeof(SubscriptionExtender));
                    return;
                }

               if (!DoIt()) return;
              
                SaveOutputParameters(typeof(SubscriptionExtender));
                SaveResult(RequestActionStatus.COMPLETED, typeof(SubscriptionExtender));
            }
            catch (Exception ex)
            {
                Log(EventLogEntryType.Error, "Unhandled exception: Error: " + ex.Message, typeof(SubscriptionExtender));
                SaveResult(RequestActionStatus.FAILED, typeof(SubscriptionExtender));
            }
        }


        #endregion

        #region Additional methods

        private static bool DoIt()
        {

            // Thrown exceptions reach the catch in Main, which records FAILED.
            if (ActivityId <= 0) throw new Exception("This activity cannot be run without an request activity in ValneLix.");

            using (var context = new DomainContainer())
            {
                // Single throws if no activity, or more than one, has this Id.
                var currentRequest = context.RequestActivities.Single(ra => ra.Id == ActivityId);

                // Searches every request of the service instance, not only the current one, and
                // takes the first activity that has a WaitUntil and a SubscriptionEndDate
                // parameter.
                var reqActivityWaiting = currentRequest.ServiceInstance_Request
                                                        .ServiceInstance.ServiceInstance_Requests // same instance
                                                        .SelectMany(sir => sir.RequestActivities) // all the activities for a service request even if they have their own service request
                                                        .FirstOrDefault(ra => ra.WaitUntil.HasValue // is waiting
                                                                        && ra.RequestParameters.FirstOrDefault(p => p.VariableName == "SubscriptionEndDate") != null); // ... for subscription end date

                if (reqActivityWaiting != null)
                {
                    reqActivityWaiting.RequestParameters.First(rp => rp.VariableName == "SubscriptionEndDate").Value = NewSubscriptionEndDate.ToString();
                    // First throws if the waiting activity has no State parameter.
                    reqActivityWaiting.RequestParameters.First(rp => rp.VariableName == "State").Value = "0";
                    // With WaitUntil cleared, the activity no longer matches the waiting filter
                    // above.
                    reqActivityWaiting.WaitUntil = null;
                }
                else
                {
                    Log(EventLogEntryType.Error, "Could not find service instance to extend subscription time.", typeof(SubscriptionExtender));
                    SaveResult(RequestActionStatus.FAILED, typeof(SubscriptionExtender));
                    // Returning before SaveChanges leaves nothing persisted.
                    return false;
                }

                // Also update the instance attribute
                var attribute = currentRequest.ServiceInstance_Request.ServiceInstance.InstanceAttributes.FirstOrDefault(ia => ia.ParameterName == "SubscriptionEndDate");
                // A missing attribute is only logged, so the request changes are still saved and
                // DoIt succeeds.
                if (attribute != null)
                {
                    attribute.Value = NewSubscriptionEndDate.ToString();
                }
                else
                {
                    Log(EventLogEntryType.Error, "Could not find instance attribute for subscription end date.", typeof(SubscriptionExtender));
                }

                // A single SaveChanges writes the request parameters and the attribute together.
                context.SaveChanges();
                return true;
            }
        }

        #endregion

    }
}
