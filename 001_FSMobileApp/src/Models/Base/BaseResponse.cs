/*
 * Response envelope types: BaseResponse carries a Status, an Error and an untyped Body.
 * GenericResponseBody<T> wraps a typed Data payload, and AttachmentError pairs an ID with a
 * message.
 */
namespace FSMobileApp.Models.Base
{
    public class BaseResponse
    {
        public Status Status { get; set; }

        public Error Error { get; set; }

        /// <summary>
        /// Typed as object, so whatever the deserializer produces lands here unconverted and
        /// callers must convert it further.
        /// </summary>
        public object Body { get; set; }
    }

    public class Status
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }

    public class Error
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }

    public class GenericResponseBody<T>
    {
        public T Data { get; set; }
    }
    public class AttachmentError
    {
        public string ID { get; set; }

        public string Message { get; set; }
    }
}
