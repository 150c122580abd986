/*
 * Signature for a web API request handler; the handler returns its reply by assigning the ref
 * responseData argument.
 */
namespace GARDANIX.Web.Utility
{
    public delegate void ProcessWebAPIRequest(object sender, object requestData, ref object responseData);
}
