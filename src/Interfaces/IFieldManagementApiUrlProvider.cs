/*
 * Exposes base URLs for the field management and gateway APIs, plus the gateway endpoint.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface IFieldManagementApiUrlProvider
{
    string FieldManagementApiBaseUrl { get;  }

    string FieldGatewayApiBaseUrl { get; }

    string FieldGatewayEndpoint { get; }
}
