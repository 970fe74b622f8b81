// Stand-in for the host's SQS settings, read from the host's settings file.
namespace VALNEVIK.Huxley.Utilities.AwsSqs
{
    public class SqsSettings
    {
        public string QueueUrl { get; set; }
        public string ServiceUrl { get; set; }
        public string Region { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
    }
}
