/*
 * Declares the shared contract for API responses that carry an error message.
 */
namespace LoteriasApp.Models.Api
{
    public interface IApiFailure { string Error { get; set; } }
}
