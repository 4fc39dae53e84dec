/*
 * Reads and writes a staff user's mobile imaging settings through the staff user repository. Each
 * method first calls Get to confirm the user exists and returns NotFound if it does not. Reads
 * copy staffUser.Settings into a UserSettingsDto. Writes fetch the settings object with
 * GetUserSettings, change fields and then call Save. UpdateUserSettings replaces all three values,
 * whereas the two single-flag methods change only one.
 */
using System;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin.User
{
    public class UserSettingsService : IUserSettingsService
    {
        private readonly IStaffUserRepository staffUserRepository;

        public UserSettingsService(IStaffUserRepository staffUserRepository)
        {
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
        }

        /// <summary>
        /// Returns Ok with a new DTO copied field by field from the stored settings, or NotFound
        /// when no staff user has this id.
        /// </summary>
        public IOperationResult<UserSettingsDto> GetUserSettings(Guid userId)
        {
            var staffUser = staffUserRepository.Get(userId);
            if (staffUser is null)
            {
                return OperationResult<UserSettingsDto>.Error(OperationStatus.NotFound);
            }
            
            var userSettings = new UserSettingsDto
            {
                MobileImaging = new MobileImagingSettingsDto
                {
                    DefaultFiducialTypeId = staffUser.Settings.DefaultFiducialTypeFk,
                    ShowMobile2DFirstUse = staffUser.Settings.ShowMobile2DFirstUse,
                    ShowMobile3DFirstUse = staffUser.Settings.ShowMobile3DFirstUse,
                }
            };
            return OperationResult<UserSettingsDto>.Ok(userSettings);
        }

        public IOperationResult UpdateUserSettings(Guid userId, UserSettingsDto userSettings)
        {
            // The body checks run before any repository call, so a malformed request gets
            // BadRequest even when the user id is unknown.
            if (userSettings == null)
            {
                return OperationResult<UserSettingsDto>.Error(OperationStatus.BadRequest, "User Settings are required");
            }
            if (userSettings.MobileImaging == null)
            {
                return OperationResult<UserSettingsDto>.Error(OperationStatus.BadRequest, "User Settings for mobile imaging are required");
            }
            
            var staffUser = staffUserRepository.Get(userId);
            if (staffUser is null)
            {
                return OperationResult<UserSettingsDto>.Error(OperationStatus.NotFound);
            }
            var staffUserSettings = staffUserRepository.GetUserSettings(userId);
            // Every field is overwritten, so callers must send the full set: a null
            // DefaultFiducialTypeId clears the stored default, and an omitted boolean arrives as
            // false and is stored as false.
            staffUserSettings.DefaultFiducialTypeFk = userSettings.MobileImaging.DefaultFiducialTypeId;
            staffUserSettings.ShowMobile2DFirstUse = userSettings.MobileImaging.ShowMobile2DFirstUse;
            staffUserSettings.ShowMobile3DFirstUse = userSettings.MobileImaging.ShowMobile3DFirstUse;
            // Save runs after all three assignments, so the values are written together.
            staffUserSettings.Save();
            
            return OperationResult.Ok();
        }
        
        /// <summary>
        /// Partial update that changes only the 2D first-use flag and leaves the fiducial default
        /// and the 3D flag as stored; the input is a plain bool, so there is no body to validate.
        /// </summary>
        public IOperationResult UpdateMobile2DShowFirstScreenSettings(Guid userId, bool showMobile2DShowFirstScreen)
        {
            var staffUser = staffUserRepository.Get(userId);
            if (staffUser is null)
            {
                return OperationResult<UserSettingsDto>.Error(OperationStatus.NotFound);
            }
            var staffUserSettings = staffUserRepository.GetUserSettings(userId);
            staffUserSettings.ShowMobile2DFirstUse = showMobile2DShowFirstScreen;
            staffUserSettings.Save();
            
            return OperationResult.Ok();
        }
        
        /// <summary>
        /// Same as the 2D method but for the 3D first-use flag, with the same NotFound check and a
        /// single-field save.
        /// </summary>
        public IOperationResult UpdateMobile3DShowFirstScreenSettings(Guid userId, bool showMobile3DShowFirstScreen)
        {
            var staffUser = staffUserRepository.Get(userId);
            if (staffUser is null)
            {
                return OperationResult<UserSettingsDto>.Error(OperationStatus.NotFound);
            }
            var staffUserSettings = staffUserRepository.GetUserSettings(userId);
            staffUserSettings.ShowMobile3DFirstUse = showMobile3DShowFirstScreen;
            staffUserSettings.Save();
            
            return OperationResult.Ok();
        }
    }
}
