/*
 * Data for one wound graph: the measurement points, a visibility flag per measure, a label, an
 * ordering index and an attribute type key.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.Api.Wound.Dto
{
	public class WoundGraphDto
	{
		public List<MeasurementDataDto> MeasurementDataList { get; set; }

		public bool IsAreaVisible { get; set; }

		public bool IsAreaReductionVisible { get; set; }

		public bool IsMeanDepthVisible { get; set; }

		public bool IsMaxDepthVisible { get; set; }

		public bool IsVolumeVisible { get; set; }

		public bool IsPerimeterVisible { get; set; }

		public string Label { get; set; }

		public int OrderIndex { get; set; }

		public Guid AttributeTypeKey { get; set; }
	}
}
