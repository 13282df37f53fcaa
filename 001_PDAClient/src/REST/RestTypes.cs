/*
 * Callback signatures for completion, progress, errors and response details, plus an enum of HTTP
 * method names.
 */
namespace PDAClient.REST
{
    public delegate void DoneDelegate();
    public delegate bool ProgressDelegate(int totalBytes);
    public delegate void ErrorInfoDelegate(int code, string desc);
    public delegate void ResponseInfoDelegate(string statusDescr, string unitType, long contentLength);

    public enum HttpMethods { GET, PUT, POST, DELETE, HEAD, OPTIONS, LIST, UNKNOWN }
}
