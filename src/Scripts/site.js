// The site's own script: feed lists, likes, comments, the group wall and album uploads.
$.ajaxSetup({ cache: false });

function popup_share(url, width, height) {
    window.open(url, 'share', 'width=' + width + ',height=' + height);
}

// Fills #feeds from api/FeedsComment: 1 latest, 3 hot, 4 upcoming, 5 a category's posts.
function loadFeeds(feedtype, categoryId) {
    $.getJSON('/api/FeedsComment', { feedtype: feedtype, CategoryId: categoryId || 0 }, function (posts) {
        var list = $('#feeds').empty();
        $.each(posts, function (i, p) {
            var comments = $('<div class="comments">');
            $.each(p.Comments, function (j, c) { comments.append(commentHtml(c.CommentedByAvatar, c.CommentedBy, c.Description)); });
            list.append($('<div class="feed">').attr('data-id', p.FeedPostId).append(
                $('<img alt="">').attr('src', p.ImageURL1),
                $('<h3>').append($('<a>').attr('href', p.URL).text(p.Title)),
                $('<p class="meta">').text([p.Source, p.PublishDate].filter(Boolean).join(' - ')),
                $('<p>').text(p.ShortDescription),
                $('<span class="like">').append($('<span class="like-count">').text(p.LikeCount), ' ',
                    $('<a href="#" class="like-link">').attr('data-feed', p.FeedPostId).text(p.IsLiked)),
                ' ', $('<a>Facebook</a>').attr('href', p.ShareUrlFb), ' ', $('<a>Twitter</a>').attr('href', p.ShareUrlTwitter),
                $('<p class="comment-count">').text(p.NoOfComments), comments,
                '<form class="comment-form"><input name="Description" /> <button type="submit">Comment</button></form>'));
        });
    });
}

function commentHtml(avatar, name, text) {
    return $('<p class="comment">').append($('<img class="avatar" alt="">').attr('src', avatar), $('<b>').text(name + ': '), document.createTextNode(text));
}

// Like and Unlike call Home/FeedLike and Home/FeedUnlike.
$(document).on('click', '.like-link', function (e) {
    e.preventDefault();
    var link = $(this), count = link.closest('.like').find('.like-count');
    $.getJSON('/Home/Feed' + link.text(), { feedId: link.data('feed') }, function (r) {
        if (r.message === 'false') {
            count.text('Please sign in to like posts.');
            return;
        }
        count.text(r.count);
        link.text(r.status);
    });
});

$(document).on('submit', '.comment-form', function (e) {
    e.preventDefault();
    var form = $(this), feed = form.closest('.feed');
    $.post('/api/FeedsComment', { FeedId: feed.data('id'), Description: form.find('[name=Description]').val() }, function (c) {
        feed.find('.comments').append(commentHtml(c.CommentedByAvatar, c.CommentedBy, c.Description));
        form[0].reset();
    });
});

// The group wall: a message, or a link previewed by Profile/StreamData and shared.
$(document).on('click', '#share-preview', function () {
    $.post('/Profile/StreamData', { url: $('#share-url').val() }, function (r) {
        $('#preview').html(r ? r.result : '');
        $('#wall-form').data('share', r || null);
    });
});

$(document).on('submit', '#wall-form', function (e) {
    e.preventDefault();
    var form = $(this), share = form.data('share');
    var body = {
        Post: { GroupId: form.data('group'), Message: form.find('[name=Message]').val() },
        Source: share ? 's' : 'p',
        FeedSourceDetail: share ? { Title: share.title, Body: share.body, ImageUrl: share.imageUrl, Embed: share.videourl } : null
    };
    $.ajax({ url: '/api/GroupWallPost', type: 'POST', contentType: 'application/json', data: JSON.stringify(body) }).done(function (p) {
        var post = $('<div class="wall-post">').attr('data-post', p.postId).append(commentHtml(p.imageUrl, p.fullname, p.post));
        if (share) {
            post.append($('<div>').html(share.result));
        }
        post.append('<div class="comments"></div><form class="post-comment-form"><input name="Message" /> <button type="submit">Comment</button></form>');
        $('#wall').prepend(post);
        form[0].reset();
        form.data('share', null);
        $('#preview').empty();
    });
});

$(document).on('submit', '.post-comment-form', function (e) {
    e.preventDefault();
    var form = $(this), post = form.closest('.wall-post');
    $.post('/api/Comment', { PostId: post.data('post'), Message: form.find('[name=Message]').val() }, function (c) {
        post.find('.comments').append(commentHtml(c.ImageUrl, c.CommentedByAvatar, c.Message));
        form[0].reset();
    });
});

// Album photos: each is uploaded on its own, kept in a hidden picture field, and can be removed.
$(document).on('change', '#photo-file', function () {
    var data = new FormData();
    data.append('attachments', this.files[0]);
    this.value = '';
    $.ajax({ url: '/Album/UploadImages', type: 'POST', data: data, processData: false, contentType: false }).done(function (r) {
        if (r.filenameExt) {
            $('#photos').append($('<div class="temp-photo">').append(r.view,
                $('<input type="hidden" name="picture">').val(r.filenameExt),
                $('<a href="#" class="delete-temp">Delete</a>').attr('data-image', r.filenameExt)));
        }
    });
});

$(document).on('click', '.delete-temp', function (e) {
    e.preventDefault();
    var link = $(this);
    $.getJSON('/Album/DeleteImageTemp', { image: link.data('image') }, function () { link.closest('.temp-photo').remove(); });
});

$(document).on('submit', '#album-form', function () {
    if (!$(this).find('[name=picture]').length) {
        $(this).append('<input type="hidden" name="picture" value="" />');
    }
});

// Contact import: the links come from Contact/YahooAPI and Contact/GetHotmailContacts.
$(document).on('click', '.contact-import', function (e) {
    e.preventDefault();
    $.get($(this).data('source'), function (url) { window.location = url; });
});
