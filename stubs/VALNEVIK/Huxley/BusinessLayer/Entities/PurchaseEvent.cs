// Stand-in for the accounting engine's purchase event: a bill, or the reversal of one.
namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class PurchaseEvent : DocumentEvent
    {
    }
}
