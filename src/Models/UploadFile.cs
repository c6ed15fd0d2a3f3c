/*
 * UploadFile holds an upload's bytes, extension and optional subfolder; Result returns a status
 * code with a message or path.
 */
using System.Web;

namespace ElevatorApiEx.Models
{
    public class Result
    {
        public int ErrorCode {  get; set; }
        public string Message {  get; set; }
    }

    public class UploadFile
    {
        public string Format { get; set; }

        public string Path { get; set; }

        public byte[] Data { get; set; }
    }
}
