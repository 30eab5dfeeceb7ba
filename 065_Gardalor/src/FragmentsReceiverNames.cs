// The fragments provider of a channel's archives (FragmentLoader, the archive frame receivers' fabrics) is named
// IFragmentsReceiver by its other callers: the same GetOriginalFragments.
global using IFragmentsReceiver = IFragmentsProvider;
