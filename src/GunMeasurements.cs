namespace SosigGunScale {
    /// Vanilla (unscaled) measurements of a gun, filled by GunScaler.Measure before
    /// the scale is applied. Every axis is taken along the hold point's own local
    /// right/up/forward, so "length" is the barrel axis however the gun is modeled.
    internal struct GunMeasurements {
        /// <summary>
        /// False when no enabled mesh or skinned renderer was measured; every extent then stays
        /// zero, so Length is zero and no stock shift is computed.
        /// </summary>
        public bool HasMesh;

        /// How far the geometry reaches behind the hold point (toward the stock),
        /// always >= 0. This is the part that runs over the holder's own arm.
        public float RearExtent;
        /// How far it reaches ahead of the hold point (toward the muzzle), >= 0.
        public float FrontExtent;

        public float Height; // top to bottom along the gun's local up
        public float Width; // side to side along local right

        /// Overall length of the weapon.
        public float Length => RearExtent + FrontExtent;
    }
}
