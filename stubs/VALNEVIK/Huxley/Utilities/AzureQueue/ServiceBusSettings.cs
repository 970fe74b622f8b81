// Stand-in for the host's Service Bus settings, read from the host's settings file.
namespace VALNEVIK.Huxley.Utilities.AzureQueue
{
    public class ServiceBusSettings
    {
        public string QueueName { get; set; }
    }
}
