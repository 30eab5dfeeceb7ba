/*
 * Builds a ClientConnection from an endpoint, a timeout and query parameters, reading the client
 * id from "ClientId" and the type from "ClientType". Missing or malformed values do not fail; they
 * fall back to defaults.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor.ClientServer;

/// <summary>
/// Создает подключения клиентов.
/// </summary>
public static class ClientFactory
{
    /// <summary>
    /// Создает подключение клиента по адресу, таймауту бездействия и параметрам запроса.
    /// </summary>
    public static ClientConnection CreateClient(IPEndPoint endpoint,
        int inactivityTimeout, IReadOnlyDictionary<string, string> parametric)
    {
        var clientId = ParseClientId(parametric);
        var clientType = ParseClientType(parametric);

        return new ClientConnection(endpoint, inactivityTimeout, clientId, clientType, Guid.Empty);
    }

    private static Guid ParseClientId(IReadOnlyDictionary<string, string> query)
    {
        // Guid.TryParse writes Guid.Empty on failure, so a malformed id gives the same result as a
        // missing one.
        var clientId = Guid.Empty;

        if (query.TryGetValue("ClientId", out string value))
            Guid.TryParse(value, out clientId);

        return clientId;
    }

    private static ClientType ParseClientType(IReadOnlyDictionary<string, string> query)
    {
        var clientType = ClientType.Unspecified;

        // A failed Enum.TryParse overwrites clientType with default(ClientType), which may differ
        // from Unspecified. Numeric strings parse even when undefined.
        if (query.TryGetValue("ClientType", out string value))
            Enum.TryParse<ClientType>(value, out clientType);

        return clientType;
    }
}
