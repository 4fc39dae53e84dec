/*
 * Copies an account value from series orders to patients: for each patient named in SeriesOrder,
 * it takes the patient's latest scheduled non-deleted order, reads that order's ExtendedProperty
 * value under one fixed metadata id, and inserts it as a patient ExtendedProperty under another
 * fixed id. Run is the entry point, and every query goes through the DatabaseUpgradeItem passed to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    class V120_V121_Upgrades
    {
        private readonly DatabaseUpgradeItem ctx;

        public V120_V121_Upgrades(DatabaseUpgradeItem ctx)
        {
            this.ctx = ctx;
        }

        public void Run()
        {
            MoveAccountNumberFromSeriesOrderToPatient();
        }

        private void MoveAccountNumberFromSeriesOrderToPatient()
        {
            // The distinct list does not filter on isdeleted, so a patient whose orders are all
            // deleted gets no row from the next query and is skipped; each patientFk must be a
            // non-null Guid for the cast.
            var patients = ctx.ExecuteQuery("select distinct patientFk from seriesorder")
                              .Select(p => (Guid) p[0])
                              .ToList();
            foreach (var patientId in patients)
            {
                // top 1 with descending scheduledDate picks the latest order, so SingleOrDefault
                // sees zero or one row.
                var series = ctx.ExecuteQuery(@"select top 1 id from SeriesOrder 
                                           where patientFk = @PatientId and isdeleted = 0 
                                           order by scheduledDate desc", 
                                          new Dictionary<string, object>
                                              {
                                                  {"@PatientId", patientId}
                                              }).SingleOrDefault();
                if (series != null)
                {
                    var seriesId = series[0];
                    // There is no order by, so if several live values exist, which one
                    // FirstOrDefault returns is not fixed.
                    var accountNo = ctx.ExecuteQuery(@"select value from ExtendedProperty 
                                                where metadataFk = '399CA681-272C-4C48-80EB-F18CB405C217' 
                                                  and entityId = @SeriesOrderId 
                                                  and isdeleted = 0",
                                          new Dictionary<string, object>
                                              {
                                                  { "@SeriesOrderId",  seriesId}
                                              }).FirstOrDefault();
                    if (accountNo != null)
                    {
                        var value = accountNo[0];
                        // The id input is the text "patientId-value", so the same patient and
                        // value always give the same input string.
                        var parameters = new Dictionary<string, object>
                                           {
                                               { "@id", HelperMethods.GeneratePseudoGuid(string.Format("{0}-{1}", patientId.ToString(), value.ToString())) },
                                               { "@PatientId", patientId},
                                               { "@Value", value}
                                           };
                        ctx.ExecuteNonQuery(@"insert into ExtendedProperty(id, metadataFk, entityId, value) 
                  values (@id, '719ab829-be33-459f-852c-cd0ca8e4e07e', @PatientId, @Value)", parameters);
                    }
                }
            }
        }
    }
}
