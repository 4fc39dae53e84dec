/*
 * Registers AutoMapper maps from data-access domain objects to the API's DTOs and view models, all
 * set up in the profile constructor. Each private method groups the maps for one area by calling
 * the inherited CreateMap. Maps without ForMember rely on AutoMapper matching properties by name.
 * The explicit rules cover renamed fields and turn nullable welcome-email dates into
 * OffsetDateTime values.
 */
using System;
using AutoMapper;
using NodaTime;
using NodaTime.Extensions;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Admin.PatientShortlistCriteria;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.ProgressNote.Dtos;
using Silhouette.Api.SearchDefinition;
using Silhouette.Api.StructureFromMotion.SurfaceModellingAPI;
using Silhouette.M2.Api.Dtos;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.Api.Account;

namespace Silhouette.Api
{
    public class AutoMapperProfile : Profile
    {
        public AutoMapperProfile()
        {
            CreateUserMaps();
            CreateUnitMaps();
            CreateDataArchiveMaps();
            CreateStructureFromMotionMaps();
            CreateMobile2DMaps();
            CreateImageMaps();
            CreateConfigurationMappings();
            CreateExternalAuthenticationMaps();
        }

        private void CreateExternalAuthenticationMaps()
        {
            CreateMap<ExternalAuthenticationProviderAccessGroupKey, ExternalAuthenticationProviderKeyDto>();
        }

        private void CreateUserMaps()
        {
            // The date comes from the user's Settings object. A null date stays null rather than
            // becoming a default OffsetDateTime, and a set value goes through NodaTime's
            // ToOffsetDateTime.
            CreateMap<StaffUser, UserDto>()
                .ForMember(dto => dto.LastQueuedWelcomeEmailDate, opt => opt.MapFrom(usr => usr.Settings.LastQueuedWelcomeEmailDate == null ? (OffsetDateTime?)null : usr.Settings.LastQueuedWelcomeEmailDate.Value.ToOffsetDateTime()));

            // StaffUserDetails names its fields differently, so Id, UserName and Email are mapped
            // explicitly from StaffUserId, LoginName and EmailAddress. Here the date sits directly
            // on the details object, not under Settings.
            CreateMap<StaffUserDetails, UserDto>() // used in v4 user details routes
                .ForMember(dto => dto.Id, opt =>
                {
                    opt.MapFrom(usrDet => usrDet.StaffUserId);
                })
                .ForMember(dto => dto.UserName, opt =>
                {
                    opt.MapFrom(usrDet => usrDet.LoginName);
                })
                .ForMember(dto => dto.Email, opt =>
                {
                    opt.MapFrom(usrDet => usrDet.EmailAddress);
                })
                .ForMember(dto => dto.Type, opt =>
                {
                    opt.MapFrom(usrDet => usrDet.Type);
                })
                .ForMember(dto => dto.LastQueuedWelcomeEmailDate, opt => opt.MapFrom(usrDet => usrDet.LastQueuedWelcomeEmailDate == null ? (OffsetDateTime?)null : usrDet.LastQueuedWelcomeEmailDate.Value.ToOffsetDateTime()));

            // Same null-preserving date rule as the StaffUser to UserDto map.
            CreateMap<StaffUser, HomeUserDto>()
                .ForMember(dto => dto.LastQueuedWelcomeEmailDate, opt => opt.MapFrom(usr => usr.Settings.LastQueuedWelcomeEmailDate == null ? (OffsetDateTime?)null : usr.Settings.LastQueuedWelcomeEmailDate.Value.ToOffsetDateTime()));

            // UserDto also acts as a source, so an already mapped user can be projected again by
            // name-matching into AccountDto or HomeUserDto.
            CreateMap<UserDto, AccountDto>(); // used in v4 me api

            CreateMap<StaffUserPatient, HomeUserPatientDto>();
            CreateMap<UserDto, HomeUserDto>();

        }

        private void CreateDataArchiveMaps()
        {
            // The domain type is fully qualified because inside Silhouette.Api the bare name
            // DataArchive refers to the namespace that holds DataArchiveDto.
            CreateMap<Silhouette.DataAccess.Domain.DataArchive, DataArchive.DataArchiveDto>();
        }

        private void CreateUnitMaps()
        {
            CreateMap<Unit, UnitDto>();
        }

        private void CreateStructureFromMotionMaps()
        {
            CreateMap<FiducialType, StructureFromMotion.FiducialTypeDto>();
            CreateMap<FiducialType, StructureFromMotion.FiducialTypeDetailsDto>();
            CreateMap<SurfaceModelVersion, StructureFromMotion.SurfaceModelVersionDto>();
            CreateMap<SurfaceModelImageSet, StructureFromMotion.SurfaceModelImageSetDto>();
            CreateMap<SurfaceModelImage, StructureFromMotion.SurfaceModelImageDto>();
            // One AuthenticationCertificate source maps to three destinations: an admin
            // configuration type, a surface-modelling DTO and file data.
            CreateMap<AuthenticationCertificate, Admin.Configuration.AuthenticationCertificate>();

            CreateMap<AuthenticationCertificate, StructureFromMotion.SurfaceModellingAPI.AuthenticationCertificateDto>();

            CreateMap<AuthenticationCertificate, AuthenticationCertificateFileData>()
                .ForMember(d => d.Filename, o => o.MapFrom(s => $"SSMSCert {s.ClientCode} - {s.AzureClientId}.cer"));
        }

        private void CreateMobile2DMaps()
        {
            CreateMap<Mobile2DImageData, Mobile2DImageDataDto>();
        }

        private void CreateImageMaps()
        {
            CreateMap<ImageCapture, RawImageViewModel>()
                .ForMember(raw => raw.StaffUserId, opt =>
                {
                    // ImageCapture records the capturing user as CapturedByStaffUserId, while the
                    // view model exposes it as StaffUserId.
                    opt.MapFrom(usrDet => usrDet.CapturedByStaffUserId);
                });
        }

        private void CreateConfigurationMappings()
        {
            CreateMap<PatientShortlistCriteria, PatientShortlistCriteriaDto>();
            CreateMap<DefaultUnitFilter, DefaultUnitFilterDto>();
            CreateMap<AttributeType, ImageAttributeSummaryDto>();
            CreateMap<ProgressNoteSearchResultRow, ProgressNoteSearchResultDto>();
        }
    }
}
