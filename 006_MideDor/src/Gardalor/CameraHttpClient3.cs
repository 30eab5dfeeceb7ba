// The drivers' name (about 160 out files of 006) for 003's HttpDeviceHelper, whose one-request-one-reply members they
// call: SendRequest(credential, url) = GetTextWithOptions, SendRequest(credential, url, data, encoding) = PostFormText.
global using CameraHttpClient3 = HttpDeviceHelper;
