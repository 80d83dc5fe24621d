namespace EvneNo {
    public delegate void TypedEventHandler<in T>(T arg);

    public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args);

    public delegate void EmptyEventHandler();
}
