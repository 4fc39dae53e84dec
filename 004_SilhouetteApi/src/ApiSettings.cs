/*
 * Reports whether the entry assembly is named SilhouetteConnect, computed once on first use; with
 * no entry assembly it is false.
 */
using System;
using System.Reflection;

namespace Silhouette.Api;

public static class ApiSettings
{
  public static bool IsConnect => IsConnectField.Value;

  private static readonly Lazy<bool> IsConnectField = new(() =>
    Assembly.GetEntryAssembly()?.GetName().Name == "SilhouetteConnect");
}
