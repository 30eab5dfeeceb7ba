using System.Net;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Answers with a fixed policy document (XML) that the derived processor gives.
    /// </summary>
    public abstract class StaticTextRequestProcessor : RequestProcessorBase
    {
        protected abstract string GetPolicyText();

        public override void ProcessRequest()
        {
            WriteText(HttpStatusCode.OK, "text/xml", GetPolicyText());
        }
    }
}
