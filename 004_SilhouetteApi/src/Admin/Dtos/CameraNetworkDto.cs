/*
 * Describes a camera network for the admin API; annotations require the description, type and
 * SSID, cap the text at 255 characters, and limit a key, when one is given, to 8–63 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Admin.Dtos;

public class CameraNetworkDto
{
    public Guid? Id { get; set; }

    [Required]
    [MaxLength(255)]
    public string NetworkDescription { get; set; }

    [Required]
    public int NetworkType { get; set; }

    [Required]
    [MaxLength(255)]
    public string NetworkSSID { get; set; }

    [MinLength(8)]
    [MaxLength(63)]
    public string NetworkKey { get; set; }
}
