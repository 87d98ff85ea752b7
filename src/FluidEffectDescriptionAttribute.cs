/*
 * Tags fluid effect enum members with a description tag and a velocity flag. GetDescription reads
 * the tag from the member's field by reflection and otherwise falls back to a new attribute.
 */
using System;

public class FluidEffectDescriptionAttribute : Attribute {
    public string DescriptionTag;
    public bool VelocityStat;

    public FluidEffectDescriptionAttribute(string descriptionTag, bool velocityStat = false ) {
        this.DescriptionTag = descriptionTag;
        this.VelocityStat = velocityStat;
    }

    public static FluidEffectDescriptionAttribute GetDescription(EEntityFluidEffectType value) {
        var fi = value.GetType().GetField(value.ToString());
        var attributes = (FluidEffectDescriptionAttribute[])fi.GetCustomAttributes(typeof(FluidEffectDescriptionAttribute), false);
        if (attributes != null && attributes.Length > 0)
            return attributes[0];

        // Fallback example: a member named X gets the tag EntityStats/X, and VelocityStat is
        // false.
        return new FluidEffectDescriptionAttribute(string.Format("EntityStats/{0}", value.ToString()));
    }
}
