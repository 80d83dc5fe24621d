namespace EvneNo {
    public delegate void EmptyEventHandler();
}
