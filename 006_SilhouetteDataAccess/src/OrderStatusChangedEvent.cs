/*
 * XML message reporting an order's new status for a patient, with the ids of assessments linked to
 * that order written as an array element.
 */
using System;
using System.Xml.Serialization;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess
{
  [XmlRoot("orderStatusChangedEvent")]
  public class OrderStatusChangedEvent
  {
    [XmlAttribute("orderId")]
    public Guid OrderId { get; set; }

    [XmlAttribute("patientId")]
    public Guid PatientId { get; set; }

    [XmlAttribute("orderStatus")]
    public OrderStatus OrderStatus { get; set; }

    [XmlArray("linkedAssessmentIds")]
    public Guid[] LinkedAssessmentIds { get; set; }
  }
}
