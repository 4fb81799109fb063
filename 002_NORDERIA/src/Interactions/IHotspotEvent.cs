/*
 * Contract for a hotspot action: a single Execute method that receives a HotspotEventContext.
 */
namespace NORDERIA.Interactions
{
    public interface IHotspotEvent
    {
        void Execute(HotspotEventContext context);
    }
}
