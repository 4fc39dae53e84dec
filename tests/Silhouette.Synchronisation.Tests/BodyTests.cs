using System;
using Silhouette.Common;
using Silhouette.Common.Sync;
using Silhouette.Synchronisation.DataTypes;
using Xunit;

namespace Silhouette.Synchronisation.Tests
{
    public class BodyTests
    {
        private static T RoundTrip<T>(Inner inner) where T : Inner
        {
            // Each round trip goes through the serialised XML text, not the object.
            var xml = new Body { message = new Message { inner = inner } }.Serialise();
            return Assert.IsType<T>(Body.Deserialise(xml).message.inner);
        }

        private static T RoundTripReply<T>(InnerReply innerReply) where T : InnerReply
        {
            // Success replies carry ErrorCode Ok alongside the inner reply.
            var xml = new BodyReply { messageReply = new MessageReply { innerReply = innerReply }, ErrorCode = (int)TransportErrors.ErrorCode.Ok }.Serialise();
            return Assert.IsType<T>(BodyReply.Deserialise(xml).messageReply.innerReply);
        }

        [Fact]
        public void Body_round_trips_each_request_kind_under_its_own_element_name()
        {
            var patientId = Guid.NewGuid();
            var xml = new Body { message = new Message { inner = new ContactMessage { SoftwareVersion = "4.20.28.0" } } }.Serialise();
            // Each request kind is written under a short element name; contact uses "C".
            Assert.Contains("<C>", xml);

            var contact = RoundTrip<ContactMessage>(new ContactMessage { SoftwareVersion = "4.20.28.0", DeviceType = DeviceType.LIQUIDAUDITOR });
            Assert.Equal("4.20.28.0", contact.SoftwareVersion);
            // DeviceType does not round-trip: a contact message always reads back as
            // SilhouetteConnect, whatever was set.
            Assert.Equal(DeviceType.SilhouetteConnect, contact.DeviceType);

            var sync = RoundTrip<SyncMessage>(new SyncMessage
            {
                ZipFileName = "upload.zip",
                PatientsToDownload = new[] { patientId },
                DownloadOnly = true,
                DeviceIdentifier = patientId,
                Hash = "abc",
            });
            Assert.Equal("upload.zip", sync.ZipFileName);
            Assert.Equal(new[] { patientId }, sync.PatientsToDownload);
            Assert.True(sync.DownloadOnly);
            // A flag that was never set reads back false.
            Assert.False(sync.DownloadRemovedPatients);
            Assert.Equal(patientId, sync.DeviceIdentifier);
            // A sync message does not carry its device type, so it reads back Unspecified.
            Assert.Equal(DeviceType.Unspecified, sync.DeviceType);

            var search = RoundTrip<SearchMessagePrefix>(new SearchMessagePrefix
            {
                SearchString = "Smi",
                ExistingPatientIds = new[] { patientId, Guid.Empty },
                MaxRecordCount = 50,
            });
            Assert.Equal("Smi", search.SearchString);
            Assert.Equal(new[] { patientId, Guid.Empty }, search.ExistingPatientIds);
            Assert.Equal(50, search.MaxRecordCount);

            Assert.Equal("4.20", RoundTrip<FileTransferListMessage>(new FileTransferListMessage { SoftwareVersion = "4.20" }).SoftwareVersion);
        }

        [Fact]
        public void BodyReply_round_trips_each_reply_kind_and_its_error()
        {
            var patient = new PatientDetails { FirstName = "Ann", LastName = "Smith", Id = Guid.NewGuid(), DateOfBirth = new DateTime(1950, 2, 3) };

            var contact = RoundTripReply<ContactResponseMessage>(new ContactResponseMessage { SyncDownloadPossible = false, SyncCabSize = 1024 });
            Assert.False(contact.SyncDownloadPossible);
            Assert.Equal(1024, contact.SyncCabSize);

            var search = RoundTripReply<SearchResponseMessage>(new SearchResponseMessage { PatientList = new[] { patient } });
            Assert.Equal("Smith", Assert.Single(search.PatientList).LastName);
            // The date of birth comes back unchanged, with no time or zone shift.
            Assert.Equal(new DateTime(1950, 2, 3), search.PatientList[0].DateOfBirth);

            var prefix = RoundTripReply<SearchPrefixResponseMessage>(new SearchPrefixResponseMessage { PatientList = new[] { patient }, RecordCount = 7 });
            Assert.Equal(patient.Id, Assert.Single(prefix.PatientList).Id);
            Assert.Equal(7, prefix.RecordCount);

            Assert.Equal("db2", RoundTripReply<SyncResponseMessage>(new SyncResponseMessage { NewDatabaseName = "db2", FileSize = 3 }).NewDatabaseName);

            var files = RoundTripReply<FileTransferListResponseMessage>(new FileTransferListResponseMessage
            {
                FileTransferList = new[] { new FileTransferDetails { FileType = FileTransferType.CustomerLogo, ServerUrl = "http://127.0.0.1/logo", FileSize = 9 } },
            });
            Assert.Equal(FileTransferType.CustomerLogo, Assert.Single(files.FileTransferList).FileType);

            // An error reply carries only the code and its text, with no message reply.
            var error = BodyReply.Deserialise(new BodyReply
            {
                ErrorCode = (int)TransportErrors.ErrorCode.AccountLocked,
                ErrorMessage = TransportErrors.GetErrorMessage(TransportErrors.ErrorCode.AccountLocked),
            }.Serialise());
            // With no message reply serialised, none is created on reading.
            Assert.Null(error.messageReply);
            Assert.Equal(TransportErrors.ErrorCode.AccountLocked, (TransportErrors.ErrorCode)error.ErrorCode);
            Assert.Equal("The user account has been locked", error.ErrorMessage);
        }

        [Fact]
        public void A_message_without_inner_or_with_an_unknown_inner_element_reads_back_with_no_inner()
        {
            // A message without an inner element reads back with a null inner.
            Assert.Null(Body.Deserialise(new Body { message = new Message() }.Serialise()).message.inner);

            // "Q" is not a known inner element; it is skipped without throwing.
            var body = Body.Deserialise("<B><m><Q><x>1</x></Q></m></B>");
            Assert.Null(body.message.inner);
        }
    }
}
