/*
 * XML message naming an order, an assessment linked to it and the patient, each as an attribute.
 */
using System;
using System.Xml.Serialization;

namespace Silhouette.DataAccess
{
  [XmlRoot("orderLinkedEvent")]
  public class OrderLinkedEvent
  {
    [XmlAttribute("orderId")]
    public Guid OrderId { get; set; }

    [XmlAttribute("assessmentId")]
    public Guid AssessmentId { get; set; }

    [XmlAttribute("patientId")]
    public Guid PatientId { get; set; }
  }
}
