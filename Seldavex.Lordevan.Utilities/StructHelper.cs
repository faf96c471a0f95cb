/*
 * Computes the byte offset of the first field of type TDest within struct TSource by adding up the
 * marshalled sizes of the public fields that come before it in reflection order. Array fields
 * whose element type reports IsAnsiClass count as SizeConst times the element size, with SizeConst
 * read from the field's MarshalAs attribute.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;

namespace Seldavex.Lordevan.Utilities {
    public static class StructHelper {

        private static readonly ILog Log = LogManager.GetLogger("Seldavex.Lordevan.Utilities.StructHelper");

        public static int GetOffsetOf<TSource, TDest>() where TSource : struct where TDest : struct {
            // Example: for fields int, short and then TDest the result is 4 + 2 = 6, and a
            // preceding byte array with SizeConst 8 would add 8.
            int sum = 0;
            foreach (var fieldInfo in typeof(TSource).GetFields()) {
                if (fieldInfo.FieldType == typeof(TDest)) {
                    return sum;
                }
                else if (fieldInfo.FieldType.IsArray && (fieldInfo.FieldType.GetElementType()?.IsAnsiClass ?? false)) {
                    var sizeConst = fieldInfo.GetSizeConst();
                    sum += sizeConst * Marshal.SizeOf(fieldInfo.FieldType.GetElementType());
                }
                else {
                    sum += Marshal.SizeOf(fieldInfo.FieldType);
                }
            }
            // Reached only when no field has type TDest.
            throw new ArgumentOutOfRangeException($"Destination type '{typeof(TDest)}' not found in source type '{typeof(TSource)}'");
        }

        private static int GetSizeConst(this System.Reflection.FieldInfo fieldInfo) {
            var marshalAsAttribute = fieldInfo.GetCustomAttribute<MarshalAsAttribute>()
                ?? throw new InvalidOperationException($"Field '{fieldInfo.Name}' of type '{fieldInfo.DeclaringType}' is an array without MarshalAl attribute");
            return marshalAsAttribute.SizeConst;
        }
    }
}
