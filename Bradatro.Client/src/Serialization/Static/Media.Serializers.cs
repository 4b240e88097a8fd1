/*
 * Converts Newtonsoft JToken trees into client entity objects, with one static class and one
 * Deserialize(JToken) method per entity type. Every method creates a fresh instance and returns it
 * unchanged when the token is null or has no child values. Otherwise it copies each named JSON
 * property it finds onto the matching member and leaves absent ones at their defaults. Nested
 * objects are handed to that type's own deserializer, and arrays go through SelectOrDefault and
 * DeserializationHelper.SelectToArray, so a wrapper's result is built bottom-up from its parts.
 * The classes share no state and can be called in any order.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using velneNex.Umbrella.Extensions;

namespace Bradatro.Client.Serialization.Static {
	using Bradatro.Entities;

	/// <summary>
	/// Reads the common query envelope (status, message, code) and hands the "content" payload to
	/// the user deserializer, so the user data ends up in Response rather than on the envelope
	/// itself.
	/// </summary>
	public static class EntityQueryResponse_BradatroUserStaticDeserializer
	{
		public static EntityQueryResponse<BradatroUser> Deserialize(JToken @object)
		{
			var entity_ = new EntityQueryResponse<BradatroUser>();
			// HasValues is false both for an empty object and for a primitive JValue, so a bare
			// string or number here yields an empty envelope rather than an exception.
			if(@object == null || !@object.HasValues)
				return entity_;

			// Value<JToken>(key) returns null only when the key is absent; a key present with a
			// JSON null still yields a token, so these checks skip missing keys, not null values.
			var status_token = @object.Value<JToken>("status");
			if(status_token != null)
				entity_.Status = status_token.Value<string>();

			var message_token = @object.Value<JToken>("message");
			if(message_token != null)
				entity_.Message = message_token.Value<string>();

			var code_token = @object.Value<JToken>("code");
			// Code is a plain int, so the token's value must convert to an integer for this
			// assignment to succeed.
			if(code_token != null)
				entity_.Code = code_token.Value<int>();

			var content_token = @object.Value<JToken>("content");
			// The whole "content" subtree is passed on, and the inner deserializer applies its own
			// null and empty check.
			if(content_token != null)
				entity_.Response = BradatroUserStaticDeserializer.Deserialize(content_token);

			return entity_;
		}
	}
	/// <summary>
	/// Same envelope layout as the user variant above; only the deserializer used for "content"
	/// differs.
	/// </summary>
	public static class EntityQueryResponse_PrivacySettingsResponseStaticDeserializer
	{
		public static EntityQueryResponse<PrivacySettingsResponse> Deserialize(JToken @object)
		{
			var entity_ = new EntityQueryResponse<PrivacySettingsResponse>();
			if(@object == null || !@object.HasValues)
				return entity_;

			var status_token = @object.Value<JToken>("status");
			if(status_token != null)
				entity_.Status = status_token.Value<string>();

			var message_token = @object.Value<JToken>("message");
			if(message_token != null)
				entity_.Message = message_token.Value<string>();

			var code_token = @object.Value<JToken>("code");
			if(code_token != null)
				entity_.Code = code_token.Value<int>();

			var content_token = @object.Value<JToken>("content");
			if(content_token != null)
				entity_.Response = PrivacySettingsResponseStaticDeserializer.Deserialize(content_token);

			return entity_;
		}
	}
	/// <summary>
	/// Same envelope layout; "content" is read as a search result.
	/// </summary>
	public static class EntityQueryResponse_SearchResultResponseStaticDeserializer
	{
		public static EntityQueryResponse<SearchResultResponse> Deserialize(JToken @object)
		{
			var entity_ = new EntityQueryResponse<SearchResultResponse>();
			if(@object == null || !@object.HasValues)
				return entity_;

			var status_token = @object.Value<JToken>("status");
			if(status_token != null)
				entity_.Status = status_token.Value<string>();

			var message_token = @object.Value<JToken>("message");
			if(message_token != null)
				entity_.Message = message_token.Value<string>();

			var code_token = @object.Value<JToken>("code");
			if(code_token != null)
				entity_.Code = code_token.Value<int>();

			var content_token = @object.Value<JToken>("content");
			if(content_token != null)
				entity_.Response = SearchResultResponseStaticDeserializer.Deserialize(content_token);

			return entity_;
		}
	}
	/// <summary>
	/// Same envelope layout; "content" is read as user media.
	/// </summary>
	public static class EntityQueryResponse_UserMediaStaticDeserializer
	{
		public static EntityQueryResponse<UserMedia> Deserialize(JToken @object)
		{
			var entity_ = new EntityQueryResponse<UserMedia>();
			if(@object == null || !@object.HasValues)
				return entity_;

			var status_token = @object.Value<JToken>("status");
			if(status_token != null)
				entity_.Status = status_token.Value<string>();

			var message_token = @object.Value<JToken>("message");
			if(message_token != null)
				entity_.Message = message_token.Value<string>();

			var code_token = @object.Value<JToken>("code");
			if(code_token != null)
				entity_.Code = code_token.Value<int>();

			var content_token = @object.Value<JToken>("content");
			if(content_token != null)
				entity_.Response = UserMediaStaticDeserializer.Deserialize(content_token);

			return entity_;
		}
	}
	/// <summary>
	/// Unwraps a single category object found under the "category" key.
	/// </summary>
	public static class FindStuffCategoryResponseStaticDeserializer
	{
		public static FindStuffCategoryResponse Deserialize(JToken @object)
		{
			var entity_ = new FindStuffCategoryResponse();
			if(@object == null || !@object.HasValues)
				return entity_;

			var category_token = @object.Value<JToken>("category");
			if(category_token != null)
				entity_.Category = FindStuffCategoryStaticDeserializer.Deserialize(category_token);

			return entity_;
		}
	}
	/// <summary>
	/// Builds the category list from the "category" key, which here holds an array rather than the
	/// single object read by the response class above.
	/// </summary>
	public static class FindStuffCategoriesStaticDeserializer
	{
		public static FindStuffCategories Deserialize(JToken @object)
		{
			var entity_ = new FindStuffCategories();
			if(@object == null || !@object.HasValues)
				return entity_;

			// The `as` cast turns a non-array token into null before it reaches SelectToArray, and
			// each array element goes through the single-category deserializer.
			entity_.Categories = @object.Value<JToken>("category").SelectOrDefault(e=>DeserializationHelper.SelectToArray<FindStuffCategory>(e as JArray, FindStuffCategoryStaticDeserializer.Deserialize));

			return entity_;
		}
	}
	public static class FindStuffCategoryStaticDeserializer
	{
		/// <summary>
		/// The JSON key "category_name" feeds Name, and sub-categories recurse back into this
		/// method, so the depth of the result follows the depth of the input.
		/// </summary>
		public static FindStuffCategory Deserialize(JToken @object)
		{
			var entity_ = new FindStuffCategory();
			if(@object == null || !@object.HasValues)
				return entity_;

			var category_name_token = @object.Value<JToken>("category_name");
			if(category_name_token != null)
				entity_.Name = category_name_token.Value<string>();

			var description_token = @object.Value<JToken>("description");
			if(description_token != null)
				entity_.Description = description_token.Value<string>();

			var thumb_url_token = @object.Value<JToken>("thumb_url");
			if(thumb_url_token != null)
				entity_.ThumbUrl = thumb_url_token.Value<string>();

			var url_token = @object.Value<JToken>("url");
			if(url_token != null)
				entity_.Url = url_token.Value<string>();

			var sub_categories_token = @object.Value<JToken>("sub_categories");
			// Passing Deserialize itself makes every element of "sub_categories" a full
			// FindStuffCategory with its own sub-categories and alternates.
			entity_.SubCategories = sub_categories_token.SelectOrDefault(e=>DeserializationHelper.SelectToArray<FindStuffCategory>(e as JArray, Deserialize));

			var search_term_token = @object.Value<JToken>("search_term");
			if(search_term_token != null)
				entity_.SearchTerm = search_term_token.Value<string>();

			var alternates_token = @object.Value<JToken>("alternates");
			// Alternates reuse the same array helper, with each element handed to
			// AlternateStaticDeserializer.
			entity_.Alternates = alternates_token.SelectOrDefault(e=>DeserializationHelper.SelectToArray<Alternate>(e as JArray, AlternateStaticDeserializer.Deserialize));

			return entity_;
		}
	}
	public static class MediaAttributesStaticDeserializer
	{
		/// <summary>
		/// Reads name, username, type and upload date from the attribute block of a media item.
		/// </summary>
		public static MediaAttributes Deserialize(JToken @object)
		{
			var entity_ = new MediaAttributes();
			if(@object == null || !@object.HasValues)
				return entity_;

			var name_token = @object.Value<JToken>("name");
			if(name_token != null)
				entity_.Name = name_token.Value<string>();

			var username_token = @object.Value<JToken>("username");
			if(username_token != null)
				entity_.Username = username_token.Value<string>();

			var type_token = @object.Value<JToken>("type");
			if(type_token != null)
			{
				try
				{
					// Enum.Parse is case-insensitive here, and it also accepts a numeric string,
					// which it casts to MediaType even when no named member has that value.
					entity_.Type = (MediaType)Enum.Parse(typeof(MediaType), type_token.Value<string>(), true);
				}
				catch(ArgumentException)
				{
					// A null or unknown type name leaves Type at its default value.
				}
			}

			var uploaddate_token = @object.Value<JToken>("uploaddate");
			if(uploaddate_token != null)
				entity_.__uploadDate = uploaddate_token.Value<long?>();

			return entity_;
		}
	}
	public static class MediaResponseStaticDeserializer
	{
		/// <summary>
		/// Unwraps the single media object found under the "media" key.
		/// </summary>
		public static MediaResponse Deserialize(JToken @object)
		{
			var entity_ = new MediaResponse();
			if(@object == null || !@object.HasValues)
				return entity_;

			var media_token = @object.Value<JToken>("media");
			if(media_token != null)
				entity_.Media = MediaStaticDeserializer.Deserialize(media_token);

			return entity_;
		}
	}
	public static class MediaStaticDeserializer
	{
		/// <summary>
		/// Maps a media item's "_attribs" block to Attributes through
		/// MediaAttributesStaticDeserializer and copies its URL, thumb, description and title
		/// strings directly.
		/// </summary>
		public static Media Deserialize(JToken @object)
		{
			var entity_ = new Media();
			if(@object == null || !@object.HasValues)
				return entity_;

			var _attribs_token = @object.Value<JToken>("_attribs");
			if(_attribs_token != null)
				entity_.Attributes = MediaAttributesStaticDeserializer.Deserialize(_attribs_token);

			// The lowercase JSON keys browseurl, mobileurl, sourceurl and albumurl map one-to-one
			// onto the Pascal-case properties.
			var browseurl_token = @object.Value<JToken>("browseurl");
			if(browseurl_token != null)
				entity_.BrowseUrl = browseurl_token.Value<string>();

			var url_token = @object.Value<JToken>("url");
			if(url_token != null)
				entity_.Url = url_token.Value<string>();

			var mobileurl_token = @object.Value<JToken>("mobileurl");
			if(mobileurl_token != null)
				entity_.MobileUrl = mobileurl_token.Value<string>();

			var sourceurl_token = @object.Value<JToken>("sourceurl");
			if(sourceurl_token != null)
				entity_.SourceUrl = sourceurl_token.Value<string>();

			var albumurl_token = @object.Value<JToken>("albumurl");
			if(albumurl_token != null)
				entity_.AlbumUrl = albumurl_token.Value<string>();

			var thumb_token = @object.Value<JToken>("thumb");
			if(thumb_token != null)
				entity_.Thumb = thumb_token.Value<string>();

			var description_token = @object.Value<JToken>("description");
			if(description_token != null)
				entity_.Description = description_token.Value<string>();

			var title_token = @object.Value<JToken>("title");
			if(title_token != null)
				entity_.Title = title_token.Value<string>();

			return entity_;
		}
	}
	public static class MediaListStaticDeserializer
	{
		/// <summary>
		/// Reads the "media" array into Medias, running each element through
		/// MediaStaticDeserializer.
		/// </summary>
		public static MediaList Deserialize(JToken @object)
		{
			var entity_ = new MediaList();
			if(@object == null || !@object.HasValues)
				return entity_;

			// The same "media" key that MediaResponse reads as one object is read here as an
			// array; a non-array token becomes null through the `as` cast.
			entity_.Medias = @object.Value<JToken>("media").SelectOrDefault(e=>DeserializationHelper.SelectToArray<Media>(e as JArray, MediaStaticDeserializer.Deserialize));

			return entity_;
		}
	}
	public static class MediaMetadataStaticDeserializer
	{
		/// <summary>
		/// Copies width and height as integers; an absent key leaves that dimension at 0.
		/// </summary>
		public static MediaMetadata Deserialize(JToken @object)
		{
			var entity_ = new MediaMetadata();
			if(@object == null || !@object.HasValues)
				return entity_;

			var width_token = @object.Value<JToken>("width");
			if(width_token != null)
				entity_.Width = width_token.Value<int>();

			var height_token = @object.Value<JToken>("height");
			if(height_token != null)
				entity_.Height = height_token.Value<int>();

			return entity_;
		}
	}
	public static class MediaTypeStaticDeserializer
	{
		public static MediaType Deserialize(JToken @object)
		{
			var entity_ = default(MediaType);
			if(@object == null || !@object.HasValues)
				return entity_;

			return entity_;
		}
	}
	public static class BradatroErrorResponseStaticDeserializer
	{
		/// <summary>
		/// Reads an error payload and delegates the nested "extras" object, which carries an
		/// optional suggestion string.
		/// </summary>
		public static BradatroErrorResponse Deserialize(JToken @object)
		{
			var entity_ = new BradatroErrorResponse();
			if(@object == null || !@object.HasValues)
				return entity_;

			var message_token = @object.Value<JToken>("message");
			if(message_token != null)
				entity_.Message = message_token.Value<string>();

			var code_token = @object.Value<JToken>("code");
			if(code_token != null)
				entity_.Code = code_token.Value<int>();

			var extras_token = @object.Value<JToken>("extras");
			if(extras_token != null)
				entity_.Extras = BradatroExtraErrorResponseStaticDeserializer.Deserialize(extras_token);

			return entity_;
		}
	}
	public static class BradatroExtraErrorResponseStaticDeserializer
	{
		/// <summary>
		/// Only the "suggestion" key is read; other keys in the extras object are ignored.
		/// </summary>
		public static BradatroExtraErrorResponse Deserialize(JToken @object)
		{
			var entity_ = new BradatroExtraErrorResponse();
			if(@object == null || !@object.HasValues)
				return entity_;

			var suggestion_token = @object.Value<JToken>("suggestion");
			if(suggestion_token != null)
				entity_.Suggestion = suggestion_token.Value<string>();

			return entity_;
		}
	}
	public static class BradatroLoginStaticDeserializer
	{
		/// <summary>
		/// The keys "oauth_token" and "oauth_token_secret" are stored as SessionToken and
		/// SessionTokenSecret, so the property names do not match the JSON keys.
		/// </summary>
		public static BradatroLogin Deserialize(JToken @object)
		{
			var entity_ = new BradatroLogin();
			if(@object == null || !@object.HasValues)
				return entity_;

			var oauth_token_token = @object.Value<JToken>("oauth_token");
			if(oauth_token_token != null)
				entity_.SessionToken = oauth_token_token.Value<string>();

			var oauth_token_secret_token = @object.Value<JToken>("oauth_token_secret");
			if(oauth_token_secret_token != null)
				entity_.SessionTokenSecret = oauth_token_secret_token.Value<string>();

			var subdomain_token = @object.Value<JToken>("subdomain");
			if(subdomain_token != null)
				entity_.Subdomain = subdomain_token.Value<string>();

			var username_token = @object.Value<JToken>("username");
			if(username_token != null)
				entity_.Username = username_token.Value<string>();

			return entity_;
		}
	}
	public static class BradatroResponseStaticDeserializer
	{
		/// <summary>
		/// Copies the status, format, method and timestamp strings; the timestamp stays a string
		/// and is not parsed.
		/// </summary>
		public static BradatroResponse Deserialize(JToken @object)
		{
			var entity_ = new BradatroResponse();
			if(@object == null || !@object.HasValues)
				return entity_;

			var status_token = @object.Value<JToken>("status");
			if(status_token != null)
				entity_.Status = status_token.Value<string>();

			var format_token = @object.Value<JToken>("format");
			if(format_token != null)
				entity_.Format = format_token.Value<string>();

			var method_token = @object.Value<JToken>("method");
			if(method_token != null)
				entity_.Method = method_token.Value<string>();

			var timestamp_token = @object.Value<JToken>("timestamp");
			if(timestamp_token != null)
				entity_.Timestamp = timestamp_token.Value<string>();

			return entity_;
		}
	}
	public static class BradatroUpdateResponseStaticDeserializer
	{
		/// <summary>
		/// The JSON key "bodytext" is stored in Description, while url and version keep their
		/// names.
		/// </summary>
		public static BradatroUpdateResponse Deserialize(JToken @object)
		{
			var entity_ = new BradatroUpdateResponse();
			if(@object == null || !@object.HasValues)
				return entity_;

			var url_token = @object.Value<JToken>("url");
			if(url_token != null)
				entity_.Url = url_token.Value<string>();

			var version_token = @object.Value<JToken>("version");
			if(version_token != null)
				entity_.Version = version_token.Value<string>();

			var bodytext_token = @object.Value<JToken>("bodytext");
			if(bodytext_token != null)
				entity_.Description = bodytext_token.Value<string>();

			return entity_;
		}
	}
	public static class BradatroUrlStaticDeserializer
	{
		/// <summary>
		/// Unlike the all-lowercase keys elsewhere, this class reads the camel-case key
		/// "subDomain", and that value is a nested object handed to SubDomainStaticDeserializer
		/// rather than a string.
		/// </summary>
		public static BradatroUrl Deserialize(JToken @object)
		{
			var entity_ = new BradatroUrl();
			if(@object == null || !@object.HasValues)
				return entity_;

			var username_token = @object.Value<JToken>("username");
			if(username_token != null)
				entity_.Username = username_token.Value<string>();

			var subDomain_token = @object.Value<JToken>("subDomain");
			if(subDomain_token != null)
				entity_.SubDomain = SubDomainStaticDeserializer.Deserialize(subDomain_token);

			var path_token = @object.Value<JToken>("path");
			if(path_token != null)
				entity_.Path = path_token.Value<string>();

			return entity_;
		}
	}

}
