/*
 * Names the four parts of an email view, the from address, to address, subject and body, which
 * take the default values zero to three in declared order.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models.Email;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Navigation;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.Settings;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.Utils;
using Matcha.BackgroundService;
using Microsoft.AppCenter.Crashes;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
	public enum EmailViewControl
	{
		FromEmail,
		ToEmail,
		Subject,
		Body
	}
}
