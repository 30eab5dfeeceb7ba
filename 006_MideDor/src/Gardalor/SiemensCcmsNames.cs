// The Siemens plug-in's MPEG-4 stream provider, named nowhere else, joined to the built provider that does its work
// (reads the RTSP port from readfile.cgi, then plays /livestream), as its H.264/H.265 siblings do.
global using SiemensMpeg4StreamProvider = AltReadFileStreamProvider;
