/*
 * Reads and updates per-user settings; separate calls set only the mobile 2D or only the mobile 3D
 * show-first-screen flag.
 */
using Silhouette.Common.OperationHandling;
using System;

namespace Silhouette.Api.Admin.User;

public interface IUserSettingsService
{
    IOperationResult<UserSettingsDto> GetUserSettings(Guid userId);
    IOperationResult UpdateUserSettings(Guid userId, UserSettingsDto userSettings);
    IOperationResult UpdateMobile2DShowFirstScreenSettings(Guid userId, bool showMobile2DShowFirstScreen);
    IOperationResult UpdateMobile3DShowFirstScreenSettings(Guid userId, bool showMobile3DShowFirstScreen);
}
