/*
 * Declares an empty public class with no members in the business-layer namespace.
 */
namespace AuditTrail.BL
{
    public class BusinessLayerMarker
    {
    }
}
