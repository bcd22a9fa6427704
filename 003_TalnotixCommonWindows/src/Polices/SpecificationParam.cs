using System;
using Talnotix;
using System.Reflection;

namespace Talnotix.Common.Windows.Polices {
    internal class SpecificationParam {
        internal delegate void TestRequestItem(object o);
        
        internal static Module _MerchantParam;

        static SpecificationParam() {
            _MerchantParam = typeof(SpecificationParam).Assembly.ManifestModule;
        }
        
        internal static void ComputeSerializer(int typemdt){
            // Adds the TypeDef table prefix to a row number to form a metadata token for the type.
            Type t = _MerchantParam.ResolveType(0x02000000 + typemdt);
            foreach(FieldInfo fi in t.GetFields()){
                // Each field's method is found by turning its field token into a method token with
                // the same row number, so field and method order must match.
                MethodInfo mi = (MethodInfo)_MerchantParam.ResolveMethod(fi.MetadataToken + 0x06000000);
                fi.SetValue(null, Delegate.CreateDelegate(t, mi));
            }
        }
    }
}
