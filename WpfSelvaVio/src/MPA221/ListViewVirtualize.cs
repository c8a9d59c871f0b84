namespace ListViewVirtualize
{
    // The namespace NewMPA221DeviceParam names in a using; none of its types is used.
}
