/*
 * Declares an internal asynchronous service with one linking call, taking credentials, an integer
 * and a Guid, and one parameterless unlinking call.
 */
using System;
using System.Threading.Tasks;

using Gardalor.CloudIntegration;

internal interface ICloudAccountLinker : Gardalor.IService
{
	Task LinkCloudAccountAsync(
		CloudAccountCredentials credentials,
		int code,
		Guid id
	);

	Task UnlinkAllAccountsAsync();
}
