/*
 * Combinable bit flags; Default is Access | Assign | InstantiatedWithFixedConstructorSignature, so
 * 1 + 2 + 4 = 7, leaving 8 out.
 */
using System;
using System.Web;

namespace Welvera.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
