using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Drarivan.HdibMethods
{
    /// <summary>
    /// Moves image data between objects of two libraries by reflection alone. The source's ToHdib
    /// yields a native HDIB handle, and the target's FromHdib consumes it. Only the runtime types
    /// of the objects are inspected.
    /// </summary>
    internal class HdibMethods
    {
        /// <summary>
        /// Frees the duplicate handle made in ApplyTo. It is bound to kernel32, so ApplyTo only
        /// works on Windows.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GlobalFree")]
        private static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// CopyTo method, copies the source object to the target object. Taking into account the source/target
        /// image types (ImageGear/Drarivan). The object is a 'copy'. Supported types:
        /// Drarivan.ImagXpressCore.Kernel.Pixel
        /// Drarivan.ImagXpressCore.Kernel.RegionData
        /// Drarivan.ImagXpressCore.Kernel.PaletteEntryWrapper
        /// Drarivan.ImagXpressCore.Kernel.Image
        /// Drarivan.ImagXpressCore.Kernel.RasterImage
        /// ImageGear.Pixel
        /// ImageGear.RegionData
        /// ImageGear.PaletteEntryWrapper
        /// ImageGear.Image
        /// ImageGear.RasterImage
        /// </summary>
        public static void CopyTo(object source, object target)
        {
            // A null source or target throws NullReferenceException here, before any argument
            // check.
            Type destinationType = target.GetType();
            Type sourceType = source.GetType();
            // The namespace prefix check is only a first filter; the method lookups below decide
            // what is supported.
            string destinationTypeName = destinationType.ToString();
            string sourceTypeName = sourceType.ToString();

            // Verify that we were sent valid types.
            if (!(destinationTypeName.StartsWith("Drarivan.") ||
                  destinationTypeName.StartsWith("ImageGear.")))
            {
                throw new ArgumentException("The destination object is not a supported type.");
            }
            if (!(sourceTypeName.StartsWith("Drarivan.") ||
                  sourceTypeName.StartsWith("ImageGear.")))
            {
                throw new ArgumentException("The source object is not a supported type.");
            }

            // Check for the target being a valid target type.
            HdibMethodInfo onMethodInfo = HdibMethodInfo.FindFromHdibMethod(target);
            // Null means either no matching FromHdib was found or more than one non-public
            // candidate was found.
            if (onMethodInfo.Method == null)
            {
                throw new ArgumentException("The destination object is not a supported type.");
            }
            // Check for the source being a valid source type.
            HdibMethodInfo fromMethodInfo = HdibMethodInfo.FindToHdibMethod(source);
            if (fromMethodInfo.Method == null)
            {
                throw new ArgumentException("The source object is not a supported type.");
            }

            // Connect the source to the target (ie. target.FromHdib(source.ToHdib()))
            object[] toHdibParams = new object[]
            {
                fromMethodInfo.ReturnDuplicateEnumValue
            };
            // The source is called first with ReturnDuplicate, so it keeps its own image and the
            // handle passed on is a fresh one. The target takes that handle with TransferInternal
            // rather than copying it again. Exceptions thrown inside either invoked method arrive
            // wrapped in TargetInvocationException.
            object[] fromHdibParms = new object[]
            {
                fromMethodInfo.Method.Invoke(source, toHdibParams),
                onMethodInfo.TransferInternalEnumValue
            };
            onMethodInfo.Method.Invoke(target, fromHdibParms);
        }

        /// <summary>
        /// TransferTo method, transfers ownership of the internal image object of the source object to the
        /// target object. Taking into account the source/target image types (ImageGear/Drarivan). The
        /// source object is no longer getting its internals used. Supported types:
        /// Drarivan.ImagXpressCore.Kernel.Pixel
        /// Drarivan.ImagXpressCore.Kernel.RegionData
        /// Drarivan.ImagXpressCore.Kernel.PaletteEntryWrapper
        /// Drarivan.ImagXpressCore.Kernel.Image
        /// Drarivan.ImagXpressCore.Kernel.RasterImage
        /// ImageGear.Pixel
        /// ImageGear.RegionData
        /// ImageGear.PaletteEntryWrapper
        /// ImageGear.Image
        /// ImageGear.RasterImage
        /// </summary>
        public static void TransferTo(object source, object target)
        {
            Type destinationType = target.GetType();
            Type sourceType = source.GetType();
            string destinationTypeName = destinationType.ToString();
            string sourceTypeName = sourceType.ToString();

            // Verify that we were sent valid types.
            if (!(destinationTypeName.StartsWith("Drarivan.") ||
                  destinationTypeName.StartsWith("ImageGear.")))
            {
                throw new ArgumentException("The destination object is not a supported type.");
            }
            if (!(sourceTypeName.StartsWith("Drarivan.") ||
                  sourceTypeName.StartsWith("ImageGear.")))
            {
                throw new ArgumentException("The source object is not a supported type.");
            }

            // Check for the target being a valid target type.
            HdibMethodInfo onMethodInfo = HdibMethodInfo.FindFromHdibMethod(target);
            if (onMethodInfo.Method == null)
            {
                throw new ArgumentException("The destination object is not a supported type.");
            }
            // Check for the source being a valid source type.
            HdibMethodInfo fromMethodInfo = HdibMethodInfo.FindToHdibMethod(source);
            if (fromMethodInfo.Method == null)
            {
                throw new ArgumentException("The source object is not a supported type.");
            }

            // Connect the source to the target (ie. target.FromHdib(source.ToHdib()))
            object[] toHdibParams = new object[]
            {
                fromMethodInfo.TransferInternalEnumValue
            };
            // Unlike CopyTo, the source is asked for TransferInternal, so it hands over its own
            // handle. The source must not be relied on for image data afterwards.
            object[] fromHdibParms = new object[]
            {
                fromMethodInfo.Method.Invoke(source, toHdibParams),
                onMethodInfo.TransferInternalEnumValue
            };
            onMethodInfo.Method.Invoke(target, fromHdibParms);
        }

        public delegate TResult ApplyFunc<T, TResult>(T arg);

        /// <summary>
        /// ApplyTo method, gets the internal HDIB object and sends it to a filter method whose results
        /// are returned to the calling function.
        /// </summary>
        public static TResult ApplyTo<TResult>(ApplyFunc<IntPtr, TResult> op, object target)
        {
            Type imageType = target.GetType();
            string imageTypeName = imageType.ToString();

            // Verify that we were sent valid type.
            if (!(imageTypeName.StartsWith("Drarivan.")
                || imageTypeName.StartsWith("ImageGear.")))
            {
                throw new ArgumentException("The image object is not a supported type.");
            }
            // Now check for the target being a valid type
            HdibMethodInfo fromMethodInfo = HdibMethodInfo.FindToHdibMethod(target);
            if (fromMethodInfo.Method == null)
            {
                throw new ArgumentException("The image object is not a supported type.");
            }

            IntPtr hdib = IntPtr.Zero;

            // Duplicate the image's HDIB (don't want to mess up the target).
            object[] toHdibParams = new object[]
            {
                fromMethodInfo.ReturnDuplicateEnumValue
            };
            // The result is unboxed as IntPtr. Because op gets a duplicate, the target image is
            // untouched by whatever op does.
            hdib = (IntPtr)fromMethodInfo.Method.Invoke(target, toHdibParams);

            // Call the op method and free the duplicate afterwards.
            object results = null;
            try
            {
                // op must not free the handle or keep it beyond the call. It is released with
                // GlobalFree in the finally block, even when op throws.
                results = op(hdib);
            }
            finally
            {
                // A zero handle means there is nothing to free.
                if (hdib != IntPtr.Zero)
                {
                    GlobalFree(hdib);
                }
            }
            // The handle is already freed here, so the returned value must not refer to it.
            return (TResult)results;
        }

        /// <summary>
        /// private class definition, anything available from this class could change
        /// </summary>
        internal class HdibMethodInfo
        {
            /// <summary>
            /// Enum values are stored boxed so they can go straight into Invoke's argument arrays.
            /// FindFromHdibMethod fills CreateCopyEnumValue and TransferInternalEnumValue.
            /// FindToHdibMethod fills ReturnDuplicateEnumValue and TransferInternalEnumValue.
            /// </summary>
            public MethodInfo Method;
            public object CreateCopyEnumValue;
            public object ReturnDuplicateEnumValue;
            public object TransferInternalEnumValue;

            /// <summary>
            /// Compares two enums entry by entry, in the order Enum.GetNames and Enum.GetValues
            /// return them, which is by value. Callers pass method.IsPublic as checkNames, so
            /// public methods must match both names and values and non-public ones only values. The
            /// int unboxing throws InvalidCastException for an enum whose underlying type is not
            /// int.
            /// </summary>
            private static bool EnumsEqual(Type enum1, Type enum2, bool checkNames)
            {
                // First check the names.
                if (checkNames)
                {
                    string[] names1 = Enum.GetNames(enum1);
                    string[] names2 = Enum.GetNames(enum2);
                    if (names1.Length != names2.Length)
                    {
                        return false;
                    }
                    for (int nameIndex = 0; nameIndex < names1.Length; nameIndex++)
                    {
                        if (!(names1[nameIndex].Equals(names2[nameIndex])))
                        {
                            return false;
                        }
                    }
                }

                // Now check the values.
                Array values1 = Enum.GetValues(enum1);
                Array values2 = Enum.GetValues(enum2);
                if (values1.Length != values2.Length)
                {
                    return false;
                }
                for (int nameIndex = 0; nameIndex < values1.Length; nameIndex++)
                {
                    if ((int)values1.GetValue(nameIndex) != (int)values2.GetValue(nameIndex))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// High tech reflection works here. Find the method named FromHdib that takes an IntPtr as the first parameter.
            /// </summary>
            public static HdibMethodInfo FindFromHdibMethod(object o)
            {
                // Public methods are scanned before non-public ones. A matching public FromHdib is
                // returned at once. A non-public match is kept while the scan continues, and a
                // second one makes the result null as ambiguous.
                HdibMethodInfo result = new HdibMethodInfo();

                Type objectType = o.GetType();
                BindingFlags[] visibilities = new BindingFlags[]
                { BindingFlags.Public, BindingFlags.NonPublic };

                foreach (BindingFlags visibility in visibilities)
                {
                    MethodInfo[] methods = objectType.GetMethods(BindingFlags.Instance | visibility);
                    foreach (MethodInfo method in methods)
                    {
                        // The name filter applies only to public methods. A non-public method of
                        // any name qualifies if its signature and enum values match.
                        if (method.IsPublic && !(method.Name.Equals("FromHdib")))
                        {
                            continue;
                        }
                        ParameterInfo[] parameters = method.GetParameters();
                        if (parameters.Length != 2)
                        {
                            continue;
                        }
                        if (!(parameters[0].ParameterType == typeof(IntPtr)))
                        {
                            continue;
                        }
                        // A parameter type whose base type is System.Enum is an enum type.
                        if (!(parameters[1].ParameterType.BaseType == typeof(System.Enum)))
                        {
                            continue;
                        }
                        if (method.IsPublic &&
                            !EnumsEqual(typeof(ExpectedPublicFromHdibMethods),
                                        parameters[1].ParameterType, method.IsPublic))
                        {
                            continue;
                        }

                        if (!method.IsPublic &&
                            !EnumsEqual(typeof(ExpectedPrivateFromHdibMethods),
                                        parameters[1].ParameterType, method.IsPublic))
                        {
                            continue;
                        }
                        // Have we found it?
                        if (method.IsPublic)
                        {
                            result.Method = method;
                            result.CreateCopyEnumValue = HdibMethods.ExpectedPublicFromHdibMethods.CreateCopy;
                            result.TransferInternalEnumValue = HdibMethods.ExpectedPublicFromHdibMethods.TransferInternal;
                            return result;
                        }
                        else if (result.Method == null)
                        {
                            // The match is remembered rather than returned, so a later non-public
                            // match can still be detected.
                            result.Method = method;
                            result.CreateCopyEnumValue = HdibMethods.ExpectedPrivateFromHdibMethods.CreateCopy;
                            result.TransferInternalEnumValue = HdibMethods.ExpectedPrivateFromHdibMethods.TransferInternal;
                        }
                        else
                        {
                            // We don't use overloaded methods, this looks like an overload. Can't return a method.
                            result.Method = null;
                            return result;
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// High tech reflection works here. Find the method named ToHdib that takes a single enumeration parameter.
            /// </summary>
            public static HdibMethodInfo FindToHdibMethod(object o)
            {
                // Same rules as FindFromHdibMethod, applied to a method taking only the enum
                // parameter.
                HdibMethodInfo result = new HdibMethodInfo();

                Type objectType = o.GetType();
                BindingFlags[] visibilities = new BindingFlags[] 
                    { BindingFlags.Public, BindingFlags.NonPublic };

                foreach (BindingFlags visibility in visibilities)
                {
                    MethodInfo[] methods = objectType.GetMethods(BindingFlags.Instance | visibility);
                    foreach (MethodInfo method in methods)
                    {
                        if (method.IsPublic && !(method.Name.Equals("ToHdib")))
                        {
                            continue;
                        }
                        ParameterInfo[] parameters = method.GetParameters();
                        if (parameters.Length != 1)
                        {
                            continue;
                        }
                        if (!(parameters[0].ParameterType.BaseType == typeof(System.Enum)))
                        {
                            continue;
                        }
                        if (method.IsPublic &&
                            !EnumsEqual(typeof(ExpectedPublicToHdibMethods), parameters[0].ParameterType, 
                                        method.IsPublic))
                        {
                            continue;
                        }

                        if (!method.IsPublic &&
                            !EnumsEqual(typeof(ExpectedPrivateToHdibMethods), parameters[0].ParameterType, 
                                        method.IsPublic))
                        {
                            continue;
                        }

                        // Have we found it?
                        if (method.IsPublic)
                        {
                            result.Method = method;
                            result.ReturnDuplicateEnumValue = HdibMethods.ExpectedPublicToHdibMethods.ReturnDuplicate;
                            result.TransferInternalEnumValue = HdibMethods.ExpectedPublicToHdibMethods.TransferInternal;
                            return result;
                        }
                        else if (result.Method == null)
                        {
                            result.Method = method;
                            result.ReturnDuplicateEnumValue = HdibMethods.ExpectedPrivateToHdibMethods.ReturnDuplicate;
                            result.TransferInternalEnumValue = HdibMethods.ExpectedPrivateToHdibMethods.TransferInternal;
                        }
                        else
                        {
                            // We don't use overloaded methods, this looks like an overload. Can't return a method.
                            result.Method = null;
                            return result;
                        }
                    }
                }
                return result;
            }
        }

        // Be warned: the underlying type of these enumerations must not change.  If they do, it means that 
        // Drarivan changed the public enumerations.

        /// <summary>
        /// Available values for public FromHdib methods.
        /// </summary>
        internal enum ExpectedPublicFromHdibMethods { CreateCopy, TransferInternal }

        /// <summary>
        /// Available values for internal(private) FromHdib methods. These values are from the internal kernel.
        /// </summary>
        internal enum ExpectedPrivateFromHdibMethods { CreateCopy = 3943, TransferInternal = 3947 }

        /// <summary>
        /// Available values for public ToHdib methods.
        /// </summary>
        internal enum ExpectedPublicToHdibMethods { ReturnDuplicate, TransferInternal }

        /// <summary>
        /// Available values for internal(private) ToHdib methods. These values are from the internal kernel.
        /// </summary>
        internal enum ExpectedPrivateToHdibMethods { ReturnDuplicate = 3929, TransferInternal = 3931 }
    }
}
