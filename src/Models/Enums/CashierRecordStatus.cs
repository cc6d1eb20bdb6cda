/*
 * Enumerates the two states a cashier record can take.
 */
namespace LoteriasApp.Models.Enums
{
    public enum CashierRecordStatus
    {
        Active,
        Cancelled
    }
}
