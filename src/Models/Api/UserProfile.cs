/*
 * Login reply holding either an error model or a user with a bearer token and its expiration,
 * which AuthSessionService stores field by field.
 */
using System.Text.Json.Serialization;

namespace LoteriasApp.Models.Api;

public class UserProfile
{
    public ErrorModel? objErrorModel { get; set; }
    public User? user { get; set; }
    public string? token { get; set; }
    public DateTime expiration { get; set; }
}

/// <summary>
/// User fields are bound to camelCase JSON names; both commission values are whole numbers and are
/// kept as ints in preferences.
/// </summary>
public class User
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("userName")]
    public string UserName { get; set; }

    [JsonPropertyName("fullName")]
    public string FullName { get; set; }

    [JsonPropertyName("ownerId")]
    public int OwnerId { get; set; }

    [JsonPropertyName("state")]
    public int State { get; set; }

    [JsonPropertyName("comission")]
    public int Comission { get; set; }

    [JsonPropertyName("comissionSupervisor")]
    public int ComissionSupervisor { get; set; }

    [JsonPropertyName("isSeller")]
    public bool IsSeller { get; set; }

    [JsonPropertyName("isAdmin")]
    public bool IsAdmin { get; set; }
}
