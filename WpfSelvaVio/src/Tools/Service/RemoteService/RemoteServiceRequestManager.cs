/*
 * Talks to a remote HTTP service for a WPF view model: it logs in, loads the logged-in user and
 * the customer's pending approved requests, and exchanges per-device activation codes and
 * completion notices. Login runs authenticate and then validate. Setting RemoteLoginState to
 * Logged triggers a subscription that fetches the user and then the customer's requests, which
 * GetCustomer groups into PendingOperations. Every call goes through ExecuteQuery, which shares
 * one HttpClient, the bearer token held in _authResponse and the IsRemoteQueryRunning flag. The
 * activation and operation methods read _authResponse, so they need a completed Login. The classes
 * below are the JSON shapes that Json.NET maps responses onto.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Log.Core;
using Serilog.Events;
using Newtonsoft.Json;
using Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels;

namespace Wpf_SelvaVio.Tools.Service.RemoteService
{
	/// <summary>
	/// Exposes login state, user details and pending operations as reactive properties for binding.
	/// The private fields keep the last authentication, validation and user responses between
	/// calls.
	/// </summary>
	public class RemoteServiceRequestManager : ViewModelBase
	{
		private const string SERVER_URL = "https://service.example/";
		/// <summary>
		/// Prefix joined to each endpoint path; because it starts with a slash, it resolves from
		/// the root of the base address.
		/// </summary>
		private const string API_BASE_PATH = "/api/v1/";

		/// <summary>
		/// One client is reused for every request, so the Authorization header that ExecuteQuery
		/// sets on it applies to every later call.
		/// </summary>
		private HttpClient _client;
		/// <summary>
		/// Source of access_token for every authenticated call; it is null until the authenticate
		/// step of Login succeeds.
		/// </summary>
		private AuthResponse _authResponse;
		/// <summary>
		/// Supplies user_id to GetUser once validation succeeds.
		/// </summary>
		private ValidateResponse _validateResponse;
		/// <summary>
		/// Kept so RefreshRequests can reload requests for the same customer; it stays null until
		/// GetUser succeeds.
		/// </summary>
		private UserResponse _userResponse;

		[Reactive] public RemoteLoginState RemoteLoginState { get; private set; }
		[Reactive] public bool IsRemoteQueryRunning { get; private set; }
		[Reactive] public string Name { get; private set; }
		[Reactive] public string Surname { get; private set; }
		[Reactive] public string Email { get; private set; }
		[Reactive] public string Customer { get; private set; }
		/// <summary>
		/// Last request list deserialized by GetCustomer, replaced on each successful load.
		/// </summary>
		List<RequestResponse> _customerRequestResponseList = new List<RequestResponse>();

		/// <summary>
		/// Rebuilt by GetCustomer: it is cleared first, then gets at most one operation for
		/// requests with a pwr part and one for requests with a sta part.
		/// </summary>
		public ObservableCollection<RemoteServiceOperation> PendingOperations = new ObservableCollection<RemoteServiceOperation>();

		public RemoteServiceRequestManager()
		{
			// Initialize HttpClient
			_client = new HttpClient();
			_client.BaseAddress = new Uri(SERVER_URL);

			// WhenAnyValue reports changes of RemoteLoginState, and reaching Logged starts the
			// user load. Errors are logged here instead of thrown because nothing awaits the
			// subscription.
			this.WhenAnyValue(x => x.RemoteLoginState).Subscribe(async x =>
			{
				if (x == RemoteLoginState.Logged)
				{
					// Get user
					try
					{
						await GetUser(_validateResponse.user_id);
					}
					catch (Exception ex)
					{
						LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.App, LogEvents.App.GUI, ex, "Error getting user from remote service server.");
					}
				}
			});
		}

		/// <summary>
		/// Each step advances RemoteLoginState, and the final Logged value hands off to the
		/// constructor's subscription. An empty body at either step leaves the state at
		/// RequiringLogin or RequiringValidation without throwing.
		/// </summary>
		public async Task Login(string email, string password)
		{
			var requestContent = new Dictionary<string, string>
			{
				{ "email", email },
				{ "password", password }
			};

			try
			{
				// Clears the previous user's displayed data and operations before a new attempt.
				ResetRemoteInfo();

				RemoteLoginState = RemoteLoginState.RequiringLogin;
				// The form-encoded body makes ExecuteQuery send a POST, and the empty token leaves
				// the Authorization header as it is.
				string jsonResponseContent = await ExecuteQuery(API_BASE_PATH + "auth/authenticate", "", new FormUrlEncodedContent(requestContent), false);
				if (!string.IsNullOrEmpty(jsonResponseContent))
				{
					_authResponse = JsonConvert.DeserializeObject<AuthResponse>(jsonResponseContent);

					RemoteLoginState = RemoteLoginState.RequiringValidation;
					try
					{
						// Null content with post false makes this a GET that carries the new
						// access token.
						jsonResponseContent = await ExecuteQuery(API_BASE_PATH + "auth/validate", _authResponse.access_token, null, false);
						if (!string.IsNullOrEmpty(jsonResponseContent))
						{
							_validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(jsonResponseContent);
							RemoteLoginState = RemoteLoginState.Logged;
						}
					}
					catch (Exception ex)
					{
						RemoteLoginState = RemoteLoginState.Failed;
						// The outer handler catches this too, so the caller sees both prefixes on
						// separate lines, "login failed" and then "failed on token validation",
						// followed by the original message.
						throw new Exception("Remote service login failed on token validation.\n" + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				RemoteLoginState = RemoteLoginState.Failed;
				throw new Exception("Remote service login failed.\n" + ex.Message);
			}
		}

		/// <summary>
		/// Reloads pending requests for the loaded user's customer. It does nothing until GetUser
		/// has stored a user with a customer, and it logs failures instead of throwing because it
		/// returns void.
		/// </summary>
		public async void RefreshRequests()
		{
			if (_userResponse != null && _userResponse.customer != null)
			{
				try
				{
					await GetCustomer(_userResponse.customer.id);
				}
				catch (Exception ex)
				{
					LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.App, LogEvents.App.GUI, ex, "Remote service RefreshRequests failed.");
				}
			}
		}

		/// <summary>
		/// Copies name, surname, email and customer name into the bound properties, then loads that
		/// customer's requests. Any failure, including one inside GetCustomer, is rethrown with a
		/// "get user" prefix.
		/// </summary>
		async Task GetUser(int user_id)
		{
			try
			{
				string jsonResponseContent = await ExecuteQuery(API_BASE_PATH + $"users/{user_id}", _authResponse.access_token, null);
				if (!string.IsNullOrEmpty(jsonResponseContent))
				{
					_userResponse = JsonConvert.DeserializeObject<UserResponse>(jsonResponseContent);
					Name = _userResponse.name;
					Surname = _userResponse.surname;
					Email = _userResponse.email;
					Customer = _userResponse.customer.name;

					// Get Customer
					await GetCustomer(_userResponse.customer.id);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Remote service get user failed.\n" + ex.Message);
			}
		}

		async Task GetCustomer(int customer_id)
		{
			try
			{
				// Because the list is cleared before the query, a failed or empty response leaves
				// no operations shown.
				PendingOperations.Clear();
				// The query string asks only for requests that are not executed, not expired and
				// approved.
				string jsonResponseContent = await ExecuteQuery(API_BASE_PATH + $"customers/{customer_id}/requests?is_executed=false&show_expired=false&approval_status=approved", _authResponse.access_token, null);
				if (!string.IsNullOrEmpty(jsonResponseContent))
				{
					Console.WriteLine(jsonResponseContent);
					_customerRequestResponseList = JsonConvert.DeserializeObject<List<RequestResponse>>(jsonResponseContent);
					if (_customerRequestResponseList.Count > 0)
					{
						// Requests with a pwr part form one operation, titled with the first
						// request's service name in upper case; a request that has both parts
						// appears in both groups. For example, 3 requests, 2 with pwr and 1 with
						// sta, give two operations with counts 2 and 1.
						List<RequestResponse> rfModuleList = _customerRequestResponseList.Where(x => x.service_request_pwr != null).ToList();
						if (rfModuleList.Count > 0)
						{
							PendingOperations.Add(new RemoteServiceOperation(rfModuleList[0].service.name.ToUpper(), rfModuleList[0].service.description, rfModuleList.Count));
							foreach (RequestResponse pendingRequest in rfModuleList)
							{
							// Devices are added to the operation just created, which is the last
							// one in the collection.
							PendingOperations[PendingOperations.Count - 1].Devices.Add(new RfChangeTargetDevice(pendingRequest));
							}
						}

						List<RequestResponse> staModuleList = _customerRequestResponseList.Where(x => x.service_request_sta != null).ToList();
						if (staModuleList.Count > 0)
						{
							PendingOperations.Add(new RemoteServiceOperation(staModuleList[0].service.name.ToUpper(), staModuleList[0].service.description, staModuleList.Count));
							foreach (RequestResponse pendingRequest in staModuleList)
							{
								PendingOperations[PendingOperations.Count - 1].Devices.Add(new StaTargetDevice(pendingRequest));
							}
						}

					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Remote service get customer failed.\n" + ex.Message);
			}
		}

		/// <summary>
		/// Posts the numeric token as a decimal string, together with the byte-order flag, and
		/// returns the server's activation code. It returns an empty string when the body is empty
		/// or when the reply names a different device serial than the one requested.
		/// </summary>
		public async Task<string> GetActivationToken(int id, string serial, bool isBigEndian, UInt32 token)
		{
			try
			{
				Console.WriteLine($"GetActivationToken: id ={id}, serial={serial}, isBigEndian={isBigEndian}, token={token}");

				var requestContent = new GetActivationCodeCommand
				{
					is_big_endian = isBigEndian,
					token = token.ToString()
				};

				string stringData = JsonConvert.SerializeObject(requestContent);
				var contentData = new StringContent(stringData, Encoding.UTF8, "application/json");

				string jsonResponseContent = await ExecuteQuery(API_BASE_PATH + $"devices/{serial}/requests/{id}/get-act-code", _authResponse.access_token, contentData);
				if (!string.IsNullOrEmpty(jsonResponseContent))
				{
					Console.WriteLine(jsonResponseContent);
					var commandResponse = JsonConvert.DeserializeObject<GetActivationCodeResponse>(jsonResponseContent);
					// A reply for a different serial falls through to the empty-string result
					// below.
					if (commandResponse != null && commandResponse.device_sn == serial)
					{
						return commandResponse.activation_code;
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Remote service get activation code failed.\n" + ex.Message);
			}

			return string.Empty;
		}

		/// <summary>
		/// Reports completion of request id on the device with that serial through a POST with no
		/// body. It returns true for a 200 with a non-empty body and false for a 200 with an empty
		/// body; any other status throws.
		/// </summary>
		public async Task<bool> OperationDone(int id, string serial)
		{
			try
			{
				string jsonResponseContent = await ExecuteQuery(API_BASE_PATH + $"devices/{serial}/requests/{id}/op-done", _authResponse.access_token, null, true);
				if (!string.IsNullOrEmpty(jsonResponseContent))
				{
					Console.WriteLine(jsonResponseContent);
					return true;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Remote service OperationDone failed.\n" + ex.Message);
			}

			return false;
		}

		/// <summary>
		/// Same flow as OperationDone, sent to the op-verified endpoint.
		/// </summary>
		public async Task<bool> OperationVerified(int id, string serial)
		{
			try
			{
				string jsonResponseContent = await ExecuteQuery(API_BASE_PATH + $"devices/{serial}/requests/{id}/op-verified", _authResponse.access_token, null, true);
				if (!string.IsNullOrEmpty(jsonResponseContent))
				{
					Console.WriteLine(jsonResponseContent);
					return true;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Remote service OperationVerified failed.\n" + ex.Message);
			}

			return false;
		}

		/// <summary>
		/// Clears only what the UI shows; the stored auth, validation and user responses remain
		/// until they are overwritten.
		/// </summary>
		void ResetRemoteInfo()
		{
			Name = "";
			Surname = "";
			Email = "";
			Customer = "";
			PendingOperations.Clear();
		}

		/// <summary>
		/// Sends one request relative to the base address and returns the body of a 200 OK reply.
		/// Any other status, including other 2xx codes, throws HttpRequestException.
		/// IsRemoteQueryRunning is true while the request is in flight and is reset in finally on
		/// every path.
		/// </summary>
		async Task<string> ExecuteQuery(string queryUri, string token, HttpContent content, bool post = false)
		{
			try
			{
				IsRemoteQueryRunning = true;

				if (!string.IsNullOrEmpty(token))
				{
					// The header is replaced only when the token changes, so repeated calls reuse
					// it; an empty token leaves any earlier header in place.
					if (_client.DefaultRequestHeaders.Authorization == null || _client.DefaultRequestHeaders.Authorization.Parameter != token)
					{
						_client.DefaultRequestHeaders.Authorization =
							new AuthenticationHeaderValue("Bearer", token);
					}
				}

				// Sends a POST when there is a body or when post forces it (op-done and
				// op-verified send no body); otherwise it sends a GET.
				HttpResponseMessage response = await (((content != null) || post) ? _client.PostAsync(queryUri, content) : _client.GetAsync(queryUri));
				IsRemoteQueryRunning = false;
				Console.WriteLine(response);

				string responseContent = await response.Content.ReadAsStringAsync();

				if (response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					return responseContent;
				}
				else
				{
					// Example: a 404 with body {} produces "Request failed with status code: 404
					// (NotFound)." then {} and a period.
					string message = string.Format("Request failed with status code: {0} ({1}).\n", (int) response.StatusCode, response.StatusCode) + responseContent + ".";
					Console.WriteLine(message);
					throw new HttpRequestException(message);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				IsRemoteQueryRunning = false;
			}
		}
	}

	/// <summary>
	/// Result of auth/authenticate. Only access_token is read, as the bearer token for later calls;
	/// Json.NET fills these public fields by matching JSON key names.
	/// </summary>
	public class AuthResponse
	{
		public string access_token;
		public string refresh_token;
		public int expires_in;
		public string token_type;
	}

	/// <summary>
	/// Result of auth/validate; user_id selects the profile that GetUser loads.
	/// </summary>
	public class ValidateResponse
	{
		public int user_id;
		public List<string> roles;
		public int expires_in;
	}

	public class RefreshCommand
	{
		public int user_id;
		public string refresh_token;
		public string grant_type;
	}

	/// <summary>
	/// id forms the customers/{id}/requests route, and name fills the Customer property.
	/// </summary>
	public class Customer
	{
		public int id { get; set; }
		public string name { get; set; }
	}

	public class UserResponse
	{
		public int id { get; set; }
		public Customer customer { get; set; }
		public string name { get; set; }
		public string surname { get; set; }
		public string email { get; set; }
		public string phone { get; set; }
		public bool is_admin { get; set; }
		public bool is_disabled { get; set; }
		public List<string> roles { get; set; }
	}

	public class Pwr
	{
		public int id { get; set; }
		public string complete_name { get; set; }
	}

	public class RequestedByUser
	{
		public int id { get; set; }
		public string name { get; set; }
		public string surname { get; set; }
		public string email { get; set; }
	}

	public class Device
	{
		public string sn { get; set; }
		public object customer_sn { get; set; }
		public object customer_pn { get; set; }
		public int owned_by_customer_id { get; set; }
		public int device_type_id { get; set; }
		public object device_reference_id { get; set; }
		public int pwr_id_factory { get; set; }
		public string name_code_internal_factory { get; set; }
		public int pwr_id_current { get; set; }
		public string name_code_internal_current { get; set; }
		public bool pwr_is_known { get; set; }
		public int? sta_id_current { get; set; }
		public bool? sta_is_known { get; set; }
	}

	/// <summary>
	/// One pending request. Whether service_request_pwr or service_request_sta is non-null decides
	/// which group GetCustomer puts it in, and service supplies that group's title and description.
	/// </summary>
	public class RequestResponse
	{
		public int id { get; set; }
		public RequestedByUser requested_by_user { get; set; }
		public Service service { get; set; }
		public ServiceRequestPwr service_request_pwr { get; set; }
		public ServiceRequestSta service_request_sta { get; set; }
		public Device device { get; set; }
		public string device_sn { get; set; }
		public DateTime requested_at { get; set; }
		public object approved_at { get; set; }
		public DateTime expires_at { get; set; }
		public object is_approved { get; set; }
		public object approved_by_user_id { get; set; }
		public bool is_executed { get; set; }
	}

	public class Service
	{
		public int id { get; set; }
		public string name { get; set; }
		public string description { get; set; }
	}

	public class ServiceRequestPwr
	{
		public Pwr pwr { get; set; }
	}

	/// <summary>
	/// Carries numbered prf_frq_N and prf_pwr_N pairs for N from 0 to 47, each filled from the JSON
	/// key of the same name.
	/// </summary>
	public class Sta
	{
		public int id { get; set; }
		public string auth_number { get; set; }
		public string conformity { get; set; }
		public string country { get; set; }
		public string description { get; set; }
		public DateTime time_start { get; set; }
		public DateTime time_end { get; set; }
		public bool is_expired { get; set; }
		public int prf_lower_power { get; set; }
		public int prf_frq_0 { get; set; }
		public int prf_pwr_0 { get; set; }
		public int prf_frq_1 { get; set; }
		public int prf_pwr_1 { get; set; }
		public int prf_frq_2 { get; set; }
		public int prf_pwr_2 { get; set; }
		public int prf_frq_3 { get; set; }
		public int prf_pwr_3 { get; set; }
		public int prf_frq_4 { get; set; }
		public int prf_pwr_4 { get; set; }
		public long prf_frq_5 { get; set; }
		public int prf_pwr_5 { get; set; }
		public int prf_frq_6 { get; set; }
		public int prf_pwr_6 { get; set; }
		public int prf_frq_7 { get; set; }
		public int prf_pwr_7 { get; set; }
		public int prf_frq_8 { get; set; }
		public int prf_pwr_8 { get; set; }
		public int prf_frq_9 { get; set; }
		public int prf_pwr_9 { get; set; }
		public int prf_frq_10 { get; set; }
		public int prf_pwr_10 { get; set; }
		public int prf_frq_11 { get; set; }
		public int prf_pwr_11 { get; set; }
		public int prf_frq_12 { get; set; }
		public int prf_pwr_12 { get; set; }
		public int prf_frq_13 { get; set; }
		public int prf_pwr_13 { get; set; }
		public int prf_frq_14 { get; set; }
		public int prf_pwr_14 { get; set; }
		public int prf_frq_15 { get; set; }
		public int prf_pwr_15 { get; set; }
		public int prf_frq_16 { get; set; }
		public int prf_pwr_16 { get; set; }
		public int prf_frq_17 { get; set; }
		public int prf_pwr_17 { get; set; }
		public int prf_frq_18 { get; set; }
		public int prf_pwr_18 { get; set; }
		public int prf_frq_19 { get; set; }
		public int prf_pwr_19 { get; set; }
		public int prf_frq_20 { get; set; }
		public int prf_pwr_20 { get; set; }
		public int prf_frq_21 { get; set; }
		public int prf_pwr_21 { get; set; }
		public int prf_frq_22 { get; set; }
		public int prf_pwr_22 { get; set; }
		public int prf_frq_23 { get; set; }
		public int prf_pwr_23 { get; set; }
		public int prf_frq_24 { get; set; }
		public int prf_pwr_24 { get; set; }
		public int prf_frq_25 { get; set; }
		public int prf_pwr_25 { get; set; }
		public int prf_frq_26 { get; set; }
		public int prf_pwr_26 { get; set; }
		public int prf_frq_27 { get; set; }
		public int prf_pwr_27 { get; set; }
		public int prf_frq_28 { get; set; }
		public int prf_pwr_28 { get; set; }
		public int prf_frq_29 { get; set; }
		public int prf_pwr_29 { get; set; }
		public int prf_frq_30 { get; set; }
		public int prf_pwr_30 { get; set; }
		public int prf_frq_31 { get; set; }
		public int prf_pwr_31 { get; set; }
		public int prf_frq_32 { get; set; }
		public int prf_pwr_32 { get; set; }
		public int prf_frq_33 { get; set; }
		public int prf_pwr_33 { get; set; }
		public int prf_frq_34 { get; set; }
		public int prf_pwr_34 { get; set; }
		public int prf_frq_35 { get; set; }
		public int prf_pwr_35 { get; set; }
		public int prf_frq_36 { get; set; }
		public int prf_pwr_36 { get; set; }
		public int prf_frq_37 { get; set; }
		public int prf_pwr_37 { get; set; }
		public int prf_frq_38 { get; set; }
		public int prf_pwr_38 { get; set; }
		public int prf_frq_39 { get; set; }
		public int prf_pwr_39 { get; set; }
		public int prf_frq_40 { get; set; }
		public int prf_pwr_40 { get; set; }
		public int prf_frq_41 { get; set; }
		public int prf_pwr_41 { get; set; }
		public int prf_frq_42 { get; set; }
		public int prf_pwr_42 { get; set; }
		public int prf_frq_43 { get; set; }
		public int prf_pwr_43 { get; set; }
		public int prf_frq_44 { get; set; }
		public int prf_pwr_44 { get; set; }
		public int prf_frq_45 { get; set; }
		public int prf_pwr_45 { get; set; }
		public int prf_frq_46 { get; set; }
		public int prf_pwr_46 { get; set; }
		public int prf_frq_47 { get; set; }
		public int prf_pwr_47 { get; set; }
	}

	public class ServiceRequestSta
	{
		public Sta sta { get; set; }
	}

	/// <summary>
	/// Serialized to JSON as the request body for get-act-code.
	/// </summary>
	public class GetActivationCodeCommand
	{
		public bool is_big_endian;
		public string token;
	}

	/// <summary>
	/// device_sn is compared with the requested serial before activation_code is returned.
	/// </summary>
	public class GetActivationCodeResponse
	{
		public string device_sn;
		public string activation_code;
	}
}
