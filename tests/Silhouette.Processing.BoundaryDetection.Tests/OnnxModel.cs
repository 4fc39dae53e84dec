using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    /// <summary>
    /// Writes the protobuf bytes of a one-node ONNX model: a 1x1 convolution of the RGB input
    /// "modelInput" (1x3xHxW) with the given weights and bias, giving 1x1xHxW logits.
    /// </summary>
    internal static class OnnxModel
    {
        /// <summary>
        /// Builds one Conv node whose weight W is 1x3x1x1 and bias B has one value, so each output
        /// logit is a weighted sum of the R, G and B values plus the bias.
        /// </summary>
        public static byte[] Conv1x1(int height, int width, float[] rgbWeights, float bias, string inputName = "modelInput")
        {
            // NodeProto fields: 1 holds the inputs in Conv's order (X, W, B), 2 the output, 4 the
            // op type.
            byte[] node = Concat(Text(1, inputName), Text(1, "W"), Text(1, "B"), Text(2, "logits"), Text(4, "Conv"));
            // GraphProto fields: 1 is the node, 2 the name, 5 the initializers, 11 the inputs and
            // 12 the outputs.
            byte[] graph = Concat(
                Bytes(1, node),
                Text(2, "outline"),
                Bytes(5, Tensor("W", new long[] { 1, 3, 1, 1 }, rgbWeights)),
                Bytes(5, Tensor("B", new long[] { 1 }, new[] { bias })),
                Bytes(11, ValueInfo(inputName, 1, 3, height, width)),
                Bytes(12, ValueInfo("logits", 1, 1, height, width)));
            // ir_version 7, graph, opset 13 of the default domain
            return Concat(Varint(1, 7), Bytes(7, graph), Bytes(8, Varint(2, 13)));
        }

        /// <summary>
        /// TensorProto fields: 1 holds the dims, 2 data_type (1 is float), 8 the name and 9 the raw
        /// bytes.
        /// </summary>
        private static byte[] Tensor(string name, long[] dims, float[] values)
        {
            byte[] raw = values.SelectMany(BitConverter.GetBytes).ToArray();
            return Concat(Concat(dims.Select(d => Varint(1, d)).ToArray()), Varint(2, 1), Text(8, name), Bytes(9, raw));
        }

        /// <summary>
        /// TypeProto.tensor_type has elem_type 1 (float) and a shape with one dim_value entry per
        /// dimension.
        /// </summary>
        private static byte[] ValueInfo(string name, params long[] dims)
        {
            byte[] shape = Concat(dims.Select(d => Bytes(1, Varint(1, d))).ToArray());
            byte[] tensorType = Concat(Varint(1, 1), Bytes(2, shape));
            return Concat(Text(1, name), Bytes(2, Bytes(1, tensorType)));
        }

        private static byte[] Varint(int field, long value)
        {
            return Concat(Key(field, 0), Raw((ulong)value));
        }

        private static byte[] Text(int field, string value)
        {
            return Bytes(field, System.Text.Encoding.UTF8.GetBytes(value));
        }

        private static byte[] Bytes(int field, byte[] value)
        {
            return Concat(Key(field, 2), Raw((ulong)value.Length), value);
        }

        private static byte[] Key(int field, int wireType)
        {
            // The field number goes above the three wire-type bits; field 11 with wire type 2
            // gives 0x5A.
            return Raw((ulong)((field << 3) | wireType));
        }

        /// <summary>
        /// Base-128 varint, low 7 bits first, with the high bit set on every byte but the last; 300
        /// gives AC 02. A negative long cast to ulong takes ten bytes.
        /// </summary>
        private static byte[] Raw(ulong value)
        {
            var bytes = new List<byte>();
            while (value >= 0x80)
            {
                bytes.Add((byte)(value | 0x80));
                value >>= 7;
            }
            bytes.Add((byte)value);
            return bytes.ToArray();
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
