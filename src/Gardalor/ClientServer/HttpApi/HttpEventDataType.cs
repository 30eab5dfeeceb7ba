/*
 * Lists the data kinds an HTTP event value can take, numbered 0 to 8.
 */
namespace Gardalor.ClientServer.HttpApi
{
    public enum HttpEventDataType
    {
        Primitive = 0,
        DateTime = 1,
        VarChar = 2,
        Blob = 3,
        String = 4,
        Guid = 5,
        EnumCollection = 6,
        TimeStamp = 7,
        /// <summary>
        /// The member name is used as spelled; renaming it changes its string form.
        /// </summary>
        Unknow = 8
    }
}
