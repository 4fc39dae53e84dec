/*
 * Turns a stored network configuration into its response DTO by copying the id, description, SSID
 * and type. The network key is always left null, so mapped responses never carry it.
 */
using System;
using Silhouette.Api.Admin.Dtos;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Admin;

public static class CameraNetworkMapper
{
    public static CameraNetworkDto Map(NetworkConfiguration network)
    {
        if (network == null)
        {
            // Every caller passes a repository result, so a null here throws instead of producing
            // an empty DTO.
            throw new ArgumentNullException(nameof(network));
        }

        return new CameraNetworkDto
        {
            Id = network.Id,
            NetworkDescription = network.Row.networkDescription,
            NetworkKey = null,
            NetworkSSID = network.Row.networkSSID,
            NetworkType = network.Row.networkType,
        };
    }
}
