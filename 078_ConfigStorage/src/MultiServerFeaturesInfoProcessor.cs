/*
 * Answers the raw "multiserverfeaturesinfo" request, which needs no license, with the
 * disabled-features info of every server in the common config, formatted together and serialized
 * into a 200 response. Any exception while reading, formatting or serializing is logged and turned
 * into a 500 response with a fixed text.
 */
using System;
using System.Linq;
using System.Net;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

// ReSharper disable once CheckNamespace
[RawRequestProcessorRegInfo(
	RequestName = "multiserverfeaturesinfo",
	NeedLicense = false,
	RequestProcessorType = typeof(MultiServerFeaturesInfoProcessor))]
internal class MultiServerFeaturesInfoProcessor : RawRequestProcessor
{
	private readonly ICommonConfigReader _serverProvidingService;

	public MultiServerFeaturesInfoProcessor(ICommonConfigReader serverProvidingService)
	{
		_serverProvidingService = serverProvidingService;
	}


	public override void Process()
	{
		try
		{
			// Select is lazy, so each server's GetDisabledFeaturesInfo runs only as the sequence
			// is enumerated, still inside this try.
			var multiServerDisabledFeaturesInfo = LicenseFeaturesFormatter.Format(
				_serverProvidingService.GetCommonConfig()
					.Servers.Select(x => x.LicParams.GetDisabledFeaturesInfo())
			);

			var stringToSend = ResponseSerializer.Serialize(multiServerDisabledFeaturesInfo);
			Finish(HttpStatusCode.OK, stringToSend, true);
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(
				ex,
				"Error while send multi server disabled features info. (2BEDB746-6904-44E3-966B-EF6E1BF6B1E8)");
			Finish(
				HttpStatusCode.InternalServerError,
				"Can't read disabled features info.",
				true);
		}
	}
}
