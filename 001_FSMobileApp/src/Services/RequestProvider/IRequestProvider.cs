/*
 * HTTP request contract where every call takes a URI and a token that defaults to an empty string,
 * and returns a BaseResponse, a tuple of one with a flag, or uploaded file data.
 */
using FSMobileApp.Models.Base;
using FSMobileApp.Models.Ticket;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace FSMobileApp.Services.RequestProvider
{
    public interface IRequestProvider
    {
        Task<BaseResponse> GetAsync<TResult>(string uri, string token = "");

        /// <summary>
        /// In this overload the posted data shares the type parameter, and displayError defaults to
        /// false, unlike the other write calls, where it defaults to true.
        /// </summary>
        Task<BaseResponse> PostAsync<TResult>(string uri, TResult data, string token = "",
            string header = "", bool displayError = false);

        Task<BaseResponse> PostAsync<TResult, TPostData>(string uri, TPostData data, string token = "",
            string header = "", bool displayError = true);
            
        Task<Tuple<BaseResponse, bool>> PostSyncApiAsync<TResult, TPostData>(string uri, TPostData data, string token = "",
            string header = "", bool displayError = true);

        Task<BaseResponse> PatchAsync<TResult, TPostData>(string uri, TPostData data, string token = "",
            string header = "", bool displayError = true);

        Task<List<FileData>> PostMultiPartAsync<TPostData>(string uri, TPostData data, string token = "",
            string header = "", bool displayError = true);

        Task<Tuple<BaseResponse, bool>> PutAsync<TResult>(string uri, TResult data, string token = "",
            string header = "", bool displayError = true);

        /// <summary>
        /// This overload takes no displayError argument at all.
        /// </summary>
        Task<BaseResponse> PutAsync<TResult, TPutData>(string uri, TPutData data, string token = "",
            string header = "");

		/// <summary>
		/// Delete returns a plain Task, so callers get no response object back.
		/// </summary>
		Task DeleteAsync(string uri, string token = "");

        Task<BaseResponse> GetDownloadAsync<TResult>(string uri, string token = "");
    }
}
