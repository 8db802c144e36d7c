// Stand-in for the scene-capture plugin's settings enums that HardwireSettings names: the values only.
public enum PositionSampleCount { k32 }
public enum CubeFaceResolution { k1024, k2048 }
