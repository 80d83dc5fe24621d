/*
 * WCF endpoint behavior, also usable as a configuration behavior extension, that adds a dispatch
 * message inspector to the service endpoint. The inspector sets the HTTP status of every fault
 * reply to 200 OK, so the fault body goes back as an ordinary response. The client-side, binding
 * and validation hooks do nothing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Net;
using System.ServiceModel.Channels;

namespace EvneNo
{
    public class SilverlightFaultBehavior : BehaviorExtensionElement, IEndpointBehavior
    {
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            if (endpointDispatcher == null)
            {
                throw new ArgumentNullException(nameof(endpointDispatcher));
            }

            var inspector = new SilverlightFaultMessageInspector();
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public override Type BehaviorType => typeof(SilverlightFaultBehavior);

        /// <summary>
        /// The configuration extension returns a plain new instance, since the behavior has no
        /// settings.
        /// </summary>
        protected override object CreateBehavior()
        {
            return new SilverlightFaultBehavior();
        }

        protected class SilverlightFaultMessageInspector : IDispatchMessageInspector
        {
            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                if (reply == null)
                {
                    throw new ArgumentNullException(nameof(reply));
                }

                // Non-fault replies are left untouched; for faults, any existing HTTP response
                // property is replaced, headers included.
                if (reply.IsFault)
                {
                    var property = new HttpResponseMessageProperty
                    {
                        StatusCode = HttpStatusCode.OK
                    };

                    reply.Properties[HttpResponseMessageProperty.Name] = property;
                }
            }

            /// <summary>
            /// No state is handed on, so BeforeSendReply receives a null correlationState.
            /// </summary>
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                return null;
            }
        }
    }
}
